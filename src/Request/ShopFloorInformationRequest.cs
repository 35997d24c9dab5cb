using RenneVik.Request;

namespace RenneVik.CBP.Request;

/// <summary>车间基础信息 分页查询条件</summary>
public class PageShopFloorInformationRequest : PageRequest { }

/// <summary>车间基础信息 列表查询条件</summary>
public class ListShopFloorInformationRequest { }

/// <summary>车间基础信息 键请求实体</summary>
public class KeyShopFloorInformationRequest
{
    /// <summary>主键（数量统计时为搅拌站项目ID）</summary>
    public long Id { get; set; }
    /// <summary>同 Id</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public long id { get => Id; set => Id = value; }
    public long? tableItemTypeId { get; set; }
    public string tableItemName { get; set; }
    public int? status { get; set; }
    public long? tableItemId { get; set; }
}

/// <summary>设置车间基础信息 请求实体</summary>
public class SetShopFloorInformationRequest
{
    /// <summary>主键（0为新增）</summary>
    public long Id { get; set; }
    /// <summary>企业ID</summary>
    public long OwnerId { get; set; }
    /// <summary>项目ID</summary>
    public long ProjectId { get; set; }
    /// <summary>车间名称</summary>
    public string Name { get; set; }
    /// <summary>车间产能</summary>
    public decimal ProductionCapacity { get; set; }
    /// <summary>车间类型（1：人工站；2：自动站）</summary>
    public int Type { get; set; }
    /// <summary>图片路径(多个路劲用逗号隔开)</summary>
    public string ImgUrl { get; set; }
    /// <summary>备注</summary>
    public string Notes { get; set; }
    /// <summary>负责人</summary>
    public string Leader { get; set; }
    /// <summary>是否有效</summary>
    public bool IsDisabled { get; set; }
    /// <summary>材料类别</summary>
    public int MaterialCategory { get; set; }
    /// <summary>显示名称</summary>
    public string DisplayName { get; set; }
}
