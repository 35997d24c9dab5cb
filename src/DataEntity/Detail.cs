using SqlSugar;
using RenneVik.Attributes;

namespace RenneVik.CBP.DataEntity;

/// <summary>
/// 用户所属项目
/// </summary>
[SugarTable("Detail", "用户所属项目")]
[SysTable]
public class Detail : IDataEntity, IBaseId
{
    /// <summary>
    /// 主键
    /// </summary>
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public virtual long Id { get; set; }

    /// <summary>
    /// 用户ID
    /// </summary>
    [SugarColumn(ColumnDescription = "用户ID")]
    public virtual long UserId { get; set; }

    /// <summary>
    /// 项目ID
    /// </summary>
    [SugarColumn(ColumnDescription = "项目ID")]
    public virtual long ProjectId { get; set; }
}
