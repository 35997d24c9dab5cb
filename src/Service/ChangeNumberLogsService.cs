/*
 * Serves list, page, get, set, delete and sync operations over one SqlSugar repository of
 * ChangeNumberLogs rows. SetAsync and SyncAsync both choose between the private UpdateAsync and
 * AddAsync by checking whether a positive Id already exists. AddAsync returns the new key, so
 * SyncAsync can record it as BusinessId. SyncAsync reports a successful result through
 * MessageCenter only when the request names a result event.
 */
namespace RenneVik.CBP.Service;

/// <summary>
/// ChangeNumberLogs服务类
/// </summary>
[ApiDescriptionSettings("CBP", Module = "cbp")]
[Description("ChangeNumberLogs服务类")]
[DisplayName("ChangeNumberLogs服务类")]
public class ChangeNumberLogsService : BaseService, IDynamicApiController, IChangeNumberLogsService
{
    private readonly IServiceProvider _provider;
    /// <summary>
    /// The only data source used for every read and write in this class.
    /// </summary>
    private readonly ISqlSugarRepository<ChangeNumberLogs> _repository;
    public ChangeNumberLogsService(IServiceProvider provider,
    ISqlSugarRepository<ChangeNumberLogs> repository) : base(provider)
    {
        _provider = provider;
        _repository = repository;
    }

    #region Service

    /// <summary>
    /// 获取ChangeNumberLogs分页列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [HttpPost, ApiDescriptionSettings(Name = "page"), DisplayName("获取ChangeNumberLogs分页列表")]
    public virtual async Task<IPagedList<ChangeNumberLogsItemResponse>> PageAsync(PageChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
    {
        var query = _repository.AsQueryable()
            .OrderBuilder(request, string.Empty, nameof(ChangeNumberLogs.Id), true);
        // Each page of entities is mapped to ChangeNumberLogsItemResponse, using the paging values
        // carried by the request.
        return await query.ToPagedListAsync<ChangeNumberLogs, ChangeNumberLogsItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取ChangeNumberLogs列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [HttpPost, ApiDescriptionSettings(Name = "list"), DisplayName("获取ChangeNumberLogs列表")]
    public virtual async Task<IEnumerable<ChangeNumberLogsItemResponse>> GetListAsync(ListChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
    {
        var query = _repository.AsQueryable();
        // The request is not read here, so every row is returned, newest ModifyTime first.
        query = query.OrderByDescending(x => x.ModifyTime);
        var listQuery = query
            .Select<ChangeNumberLogsItemResponse>();
        return await listQuery.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条ChangeNumberLogs对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [HttpGet, ApiDescriptionSettings(Name = "Get"), DisplayName("获取单条ChangeNumberLogs对象实例")]
    public virtual Task<ChangeNumberLogsResponse> GetAsync([FromQuery] KeyChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D0000);
        }
        return _repository.AsQueryable().Where(x => x.Id == request.Id)
            .Select<ChangeNumberLogsResponse>()
            .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置ChangeNumberLogs
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [HttpPost, ApiDescriptionSettings(Name = "Set"), DisplayName("设置ChangeNumberLogs")]
    public virtual async Task<bool> SetAsync(SetChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D0000);
        }
        var result = false;
        // An Id of zero or below skips the database check, so such a request always inserts. A
        // positive Id that is not found also inserts; for example, Id=42 with no row 42 goes to
        // AddAsync.
        var exist = request.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        if (exist)
        {
            result = await UpdateAsync(request, cancellationToken);
        }
        else
        {
            // Only the success flag of AddAsync is kept; the new Id it returns is discarded here.
            result = (await AddAsync(request, cancellationToken)).Item1;
        }
        return result;
    }

    /// <summary>
    /// 同步ChangeNumberLogs
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction, DisplayName("同步ChangeNumberLogs")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetChangeNumberLogsRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as Fail, so a request that is neither a delete nor carries Data ends as Fail and
        // publishes nothing.
        SyncResult result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        //删除
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // DeleteAsync throws D0017 when the row is missing. A delete for an absent BusinessId
            // therefore raises an exception instead of producing a Fail result.
            var state = await DeleteAsync(new KeyChangeNumberLogsRequest() { Id = request.BusinessId }, cancellationToken);
            result = state ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A positive BusinessId overrides whatever Id the Data carried, so the target row
                // is picked by BusinessId.
                request.Data.Id = request.BusinessId;
            }
            // As in SetAsync, a missing or non-positive Id leads to an insert rather than an
            // update.
            var isExist = request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            if (isExist)
            {
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var state = await AddAsync(request.Data, cancellationToken);
                if (state.Item1)
                {
                    // The key of the inserted row is stored in BusinessId so the published result
                    // carries it. For example, if the insert yields Id 17, BusinessId becomes 17.
                    request.BusinessId = state.Item2;
                }
                result = state.Item1 ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }
        // 只要完成一次同步结果 
        if (result != null && result.SyncStatus == Enums.SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            //通知同步结果
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            // Returns true only after a successful result has been published. A success without a
            // ResultEventId returns false, just as a failure does.
            return true;
        }
        return false;
    }

    /// <summary>
    /// 删除ChangeNumberLogs
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [HttpDelete, ApiDescriptionSettings(Name = "Delete"), DisplayName("删除ChangeNumberLogs")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D0000);
        }
        // Checking first turns a missing row into a D0017 error rather than a false return.
        var isExist = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        if (!isExist)
        {
            throw Oops.Oh(ErrorCode.D0017);
        }
        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    #endregion

    #region Private

    /// <summary>
    /// 添加方法
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<(bool, long)> AddAsync(SetChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D0000);
        }
        // Copies the request's fields onto a new entity; both AddAsync and UpdateAsync build their
        // model this way.
        var model = TypeAdapter.Adapt<ChangeNumberLogs>(request);
        var result = false;
        if (model.HasVal())
        {
            if (await _repository.InsertAsync(model, cancellationToken))
            {
                // Success needs the insert to report true and the entity's Id to have been filled
                // with a positive value. Otherwise the method returns (false, 0).
                result = model.Id > 0;
            }
        }
        // The key is returned only on success, so callers can tell a failed insert from a real Id.
        return (result, result ? model.Id : 0);
    }

    /// <summary>
    /// 编辑方法
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetChangeNumberLogsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D0000);
        }
        var model = TypeAdapter.Adapt<ChangeNumberLogs>(request);
        var result = false;
        if (model.HasVal())
        {
            // With the first IgnoreColumns argument set to true, null properties of the model are
            // left out of the UPDATE, so those columns keep their stored values. The result is
            // true when at least one row is affected.
            result = await _repository.AsUpdateable(model).IgnoreColumns(true, false, false).ExecuteCommandAsync(cancellationToken) > 0;
        }
        return result;
    }

    #endregion
}
