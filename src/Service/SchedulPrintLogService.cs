/*
 * Issues print versions for each shop floor's daily production schedule, and exposes page, list,
 * get, set, delete and sync operations on the stored print logs. AddPrintLogAsync groups the day's
 * schedules for the user's project by shop floor and fingerprints each group's schedule ids with
 * MD5. It then either reuses the version of an earlier log with the same fingerprint or inserts a
 * log with the next sequential version. The history and latest-version queries read that log table
 * by creation day. SetAsync and SyncAsync pick the private AddAsync or UpdateAsync by whether the
 * Id exists, and SyncAsync can also delete and publish its outcome.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using RenneVik.CAP;
using RenneVik.Enums;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Request;
using RenneVik.Warehouse.Abstraction;

namespace RenneVik.CBP.Service
{
    /// <summary>
    /// 排产打印服务类
    /// </summary>
    [Description("排产打印服务类")]
    [DisplayName("排产打印服务类")]
    [ApiDescriptionSettings(new[] { "CBP" }, Module = "cbp")]
    public class SchedulPrintLogService : ISchedulPrintLogService
    {
        private readonly IServiceProvider _provider;
        private readonly ISqlSugarRepository<SchedulPrintLog> _repository;
        private readonly ISqlSugarRepository<Scheduling> _schedulRepository;
        // Supplies ProjectId, which restricts the schedules read in AddPrintLogAsync, and
        // RealName, which is stamped on each new log that method inserts.
        private readonly IUserManager _userManager;
        // Version template filled with the shop floor code, the day as yyMMdd and a three-digit
        // sequence, giving for example WSP-A1-yyMMdd-003 for the third distinct print of shop
        // floor A1 that day.
        const string _versionFormat = "WSP-{0}-{1}-{2}";


        // Returns one shop floor id and version pair for each shop floor that has schedules on the
        // requested day, and inserts a log only when that shop floor's set of schedules differs
        // from every set already printed that day.
        [DisplayName("添加排产打印记录并返回对应的版本号")]
        [ApiDescriptionSettings(Name = "PrintLog")]
        [HttpPost]
        public async Task<IEnumerable<ValueText<long>>> AddPrintLogAsync(PageSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            // The day defaults to now, and everything below compares only the calendar date, so
            // the time of day in CreateDate has no effect. The schedule query clears global
            // filters and keeps schedules whose order belongs to the user's project and that were
            // created on that date. It narrows to one shop floor when sfId is positive.
            DateTime _dt = DateTime.Now;
            if (request.CreateDate.HasValue)
            {
                _dt = request.CreateDate.Value;
            }

            //获取当前工厂某时间下的，车间的排产列表

            var scheduls = await _schedulRepository.AsQueryable()
                .InnerJoin<Orders>((s, o) => o.Id == s.OrderId)
                .InnerJoin<ShopFloorInformation>((s, o, sf) => sf.Id == s.ProductionWorkShopId)
                .ClearFilter()
                .Where((s, o) => o.StirPlantId == _userManager.ProjectId && s.CreateTime.ToString("yyyy-MM-dd") == _dt.ToString("yyyy-MM-dd"))
                .WhereIF(request.sfId > 0, s => s.ProductionWorkShopId == request.sfId)
                .Select((s, o, sf) => new SchedulPrintResponse
                {
                    Id = s.Id,
                    SFId = s.ProductionWorkShopId,
                    SFCode = sf.Code
                }).ToListAsync(cancellationToken);
            // With no schedules, nothing is inserted and an empty result is returned.
            if (!scheduls.HasVal()) return Array.Empty<ValueText<long>>();
            // One log per shop floor. Version temporarily holds the shop floor code until it is
            // formatted below. SourceVal lists the schedule ids in ascending order, so ids 12, 5,
            // 9 become "5,9,12" whatever order the query returned them in, which keeps the
            // fingerprint stable.
            var _groups = scheduls.GroupBy(g => new { g.SFId, g.SFCode }, (key, items) => new SchedulPrintLog
            {
                SFId = key.SFId,
                Version = key.SFCode,
                SourceVal = string.Join(",", items.OrderBy(o => o.Id).Select(s => s.Id)),
            }).ToList();

            //获取当前工厂车间当天最后 一次打印的版本

            var versions = await _repository.AsQueryable().Where(g => g.CreateTime.Date.ToString("yyyyMMdd") == _dt.Date.ToString("yyyyMMdd"))
                .WhereIF(request.sfId > 0, g => g.SFId == request.sfId)
                .OrderByDescending(t => new { t.CreateTime, t.SFId })
                .ToListAsync(cancellationToken);

            List<ValueText<long>> _results = new List<ValueText<long>>();
            // versions holds every log created on that date, limited to one shop floor when sfId
            // is positive; for each group it is searched by shop floor id and by fingerprint.
            foreach (var item in _groups)
            {
                // The MD5 of the sorted id list is the fingerprint that decides whether this exact
                // schedule set was printed before.
                item.md5 = item.SourceVal.ToMD5();
                if (versions.HasVal() && versions.Any(g => g.SFId == item.SFId))
                {
                    // An earlier log on that day with the same fingerprint means the schedule set
                    // is unchanged, so its existing version is returned instead of a new one.
                    if (versions.Any(g => g.SFId == item.SFId && item.md5.Equals(g.md5)))
                    {
                        _results.Add(new ValueText<long>
                        {
                            Value = item.SFId,
                            Text = versions.FirstOrDefault(g => g.SFId == item.SFId && item.md5.Equals(g.md5)).Version
                        });
                        // Clearing md5 drops this group from the insert filter below, so a reused
                        // version is not written again.
                        item.md5 = string.Empty;
                        continue;
                    }
                    // The sequence is the count of that day's logs for this shop floor plus one,
                    // so with two earlier logs it becomes "003". PadLeft only pads, so a
                    // thousandth log gives "1000" rather than being cut to three digits.
                    item.Version = string.Format(_versionFormat, item.Version, _dt.ToString("yyMMdd"), (versions.Count(g => g.SFId == item.SFId) + 1).ToString().PadLeft(3, '0'));
                }
                else
                {
                    // The first print for this shop floor on that day starts at 001.
                    item.Version = string.Format(_versionFormat, item.Version, _dt.ToString("yyMMdd"), "001");
                }
                _results.Add(new ValueText<long>
                {
                    Value = item.SFId,
                    Text = item.Version
                });
            }

            //添加新的打印版本记录
            var printLogs = _groups.Where(g => !g.md5.IsEmpty() && !g.Version.IsEmpty()).ToList();
            // printLogs keeps only groups that still have a fingerprint and a version, which are
            // the groups given a new version in the loop; the insert is skipped when there are
            // none.
            if (printLogs.HasVal())
            {
                printLogs.ForEach(t => t.CreateUserName = _userManager.RealName);
                await _repository.InsertRangeAsync(printLogs, cancellationToken);
            }
            // The result covers every group, mixing reused and newly issued versions.
            return _results;
        }

        // Pages the print logs created on the requested day, today by default, optionally for one
        // shop floor.
        [DisplayName("获取打印记录日志并返回历史记录")]
        [ApiDescriptionSettings(Name = "HistoryPrintLog")]
        [HttpPost]
        public async Task<IPagedList<HistoryPrintLogResponse>> GetHistoryPrintLogAsync(PageSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            DateTime _dt = DateTime.Now;
            if (request.CreateDate.HasValue)
            {
                _dt = request.CreateDate.Value;
            }
            // ToPageListAsync fills this with the total row count across all pages, which is
            // copied into the paged result.
            RefAsync<int> total = 0;
            var items = await _repository.AsQueryable().Where(t => t.CreateTime.ToString("yyyyMMdd") == _dt.ToString("yyyyMMdd"))
                .WhereIF(request.sfId > 0, t => t.SFId == request.sfId)
                .Select(t => new HistoryPrintLogResponse { Id = t.Id, PrintVersion = t.Version, CreateTime = t.CreateTime, PrintPersonal = t.CreateUserName })
                .ToPageListAsync(request.Page, request.Size, total, cancellationToken);
            return new PagedList<HistoryPrintLogResponse>() { Items = items, Page = request.Page, PageSize = request.Size, Total = total };
        }

        // Returns, for each shop floor, the highest version logged on the requested day. Max
        // compares version strings, which matches the highest sequence because the sequence is
        // zero-padded: "…-010" sorts above "…-009". A positive sfId narrows the result to one shop
        // floor.
        [DisplayName("获取打印记录日志并返回历史记录")]
        [ApiDescriptionSettings(Name = "NewPrintLogVersionByDate")]
        [HttpPost]
        public async Task<IEnumerable<HistoryPrintLogResponse>> GetNewPrintLogVersionByDateAsync(PageSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            DateTime _dt = DateTime.Now;
            if (request.CreateDate.HasValue)
            {
                _dt = request.CreateDate.Value;
            }
            return await _repository.AsQueryable()
            .Where(g => g.CreateTime.ToString("yyyyMMdd") == _dt.ToString("yyyyMMdd"))
            .GroupBy(g => g.SFId)
            .WhereIF(request.sfId > 0, g => g.SFId == request.sfId)
            .Select(it => new HistoryPrintLogResponse { SFId = it.SFId, Version = SqlFunc.AggregateMax(it.Version) })
            .ToListAsync(cancellationToken);
        }


        /// <summary>
        /// DI构造函数
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="repository"></param>
        public SchedulPrintLogService(IServiceProvider provider,
            ISqlSugarRepository<SchedulPrintLog> repository, ISqlSugarRepository<Scheduling> schedulRepository,
            IUserManager userManager)
        {
            _provider = provider;
            _repository = repository;
            _schedulRepository = schedulRepository;
            _userManager = userManager;
        }


        /// <summary>
        /// 获取SchedulPrintLog分页列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取SchedulPrintLog分页列表")]
        [ApiDescriptionSettings(Name = "page")]
        [HttpPost]
        public virtual async Task<IPagedList<SchedulPrintLogItemResponse>> PageAsync(PageSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            // Sorting comes from OrderBuilder with the request, then ToPagedListAsync pages the
            // rows and maps them to item responses.
            var response = await _repository.AsQueryable().OrderBuilder(request).ToPagedListAsync<SchedulPrintLog, SchedulPrintLogItemResponse>(request, cancellationToken);
            return response;
        }

        /// <summary>
        /// 获取SchedulPrintLog列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取SchedulPrintLog列表")]
        [ApiDescriptionSettings(Name = "list")]
        [HttpPost]
        public virtual async Task<IEnumerable<SchedulPrintLogItemResponse>> GetListAsync(ListSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            // Returns every log, newest first, without paging.
            return await _repository.AsQueryable().OrderByDescending(x => x.CreateTime).Select<SchedulPrintLogItemResponse>().ToListAsync(cancellationToken);
        }

        /// <summary>
        /// 获取单条SchedulPrintLog对象实例
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "Get")]
        [DisplayName("获取单条SchedulPrintLog对象实例")]
        [HttpGet]
        public virtual Task<SchedulPrintLogResponse> GetAsync([FromQuery] KeySchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            // A null request fails with D1029 before any query is run.
            if (request == null) throw Oops.Oh(ErrorCode.D1029);
            return _repository.AsQueryable().Where(x => x.Id == request.Id).Select<SchedulPrintLogResponse>().FirstAsync(cancellationToken);
        }


        [ApiDescriptionSettings(Name = "Set")]
        [HttpPost]
        [DisplayName("设置SchedulPrintLog")]
        public virtual async Task<bool> SetAsync(SetSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            // Works as an upsert. An Id above zero that exists in the table is updated. A zero or
            // negative Id, or one that is not found, is inserted as a new record, and the new id
            // is not returned.
            if (request == null) throw Oops.Oh(ErrorCode.D1029);
            bool isOk = false;
            bool isAny = request.Id > 0;
            if (isAny) isAny = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
            if (isAny) isOk = await UpdateAsync(request, cancellationToken);
            else
            {
                var (result, _) = await AddAsync(request, cancellationToken);
                isOk = result;
            }
            return isOk;
        }


        /// <summary>
        /// 同步SchedulPrintLog
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [NonAction]
        [DisplayName("同步SchedulPrintLog")]
        public virtual async Task<bool> SyncAsync(SyncRequest<SetSchedulPrintLogRequest> request, CancellationToken cancellationToken = default)
        {
            // The result starts as failure and is replaced by the branch taken; if neither branch
            // applies it stays a failure. Delete is chosen only when IsDeleted is set and
            // BusinessId is positive. Otherwise Data, when present, is upserted, with BusinessId
            // taking precedence over Data.Id.
            var syncResult = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            //同步的数据是删除的操作
            if (request.IsDeleted && request.BusinessId > 0)
            {
                syncResult = await DeleteAsync(new KeySchedulPrintLogRequest { Id = request.BusinessId }, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            //同步的数据为新增或者修改的操作
            else if (request.Data.HasVal())
            {
                if (request.BusinessId > 0) request.Data.Id = request.BusinessId;
                var isAny = request.Data.Id > 0;
                if (isAny) isAny = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
                if (isAny)
                {
                    // After an update, BusinessId carries the updated record's id into the
                    // published result.
                    request.BusinessId = request.Data.Id;
                    syncResult = await UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
                else
                {
                    // 添加数据
                    var (result, dataId) = await AddAsync(request.Data, cancellationToken);
                    // A successful insert reports the newly assigned id back through BusinessId.
                    if (result) request.BusinessId = dataId;
                    syncResult = result ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }
            //发送同步数据处理结果消息
            if (syncResult != null && syncResult.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                // A message is published only on success with a non-blank ResultEventId, and only
                // then does the method return true. A successful sync without a ResultEventId
                // therefore still returns false.
                await MessageCenter.PublishSyncResultAsync(request.ResultEventId, syncResult, cancellationToken);
                return true;
            }
            return false;
        }






        /// <summary>
        /// 删除SchedulPrintLog
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "Delete")]
        [HttpDelete]
        [DisplayName("删除SchedulPrintLog")]
        public virtual async Task<bool> DeleteAsync([FromQuery] KeySchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            // A null request fails with D1029 and a missing Id fails with D1002, so callers such
            // as SyncAsync receive an exception rather than false for an absent record.
            if (request == null) throw Oops.Oh(ErrorCode.D1029);
            var isAny = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
            if (!isAny) throw Oops.Oh(ErrorCode.D1002);
            return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
        }







        #region 追加信息方法

        /// <summary>
        /// 添加SchedulPrintLog
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<(bool, long)> AddAsync(SetSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            // The request is mapped to a new entity. Success needs both the insert to report true
            // and the entity to hold a positive Id afterwards, and on failure the returned id is
            // 0.
            if (request == null) throw Oops.Oh(ErrorCode.D1029);
            var item = request.Adapt<SchedulPrintLog>();
            bool result = false;
            if (item.HasVal())
            {
                if (await _repository.InsertAsync(item, cancellationToken))
                {
                    result = item.Id > 0;
                }
            }
            return (result, result ? item.Id : 0);
        }

        /// <summary>
        /// 更新SchedulPrintLog
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<bool> UpdateAsync(SetSchedulPrintLogRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D1029);
            var item = request.Adapt<SchedulPrintLog>();
            bool result = false;
            // IgnoreColumns(true) leaves out properties that are null, so only fields set on the
            // request overwrite stored values; success means at least one row was affected.
            if (item.HasVal()) result = await _repository.AsUpdateable(item).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken) > 0;
            return result;
        }
        #endregion
    }
}
