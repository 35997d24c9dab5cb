/*
 * Declares workshop response shapes under two namespaces in one file: the full workshop record and
 * its single-record subtype in RenneVik.CBP.Response, and a reduced availability view in
 * RenneVik.CBP.Response.Information, which callers must import separately.
 */
using RenneVik.Response;

namespace RenneVik.CBP.Response
{
    /// <summary>车间基础信息列表项</summary>
    public class ShopFloorInformationItemResponse : IResponse
    {
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long ProjectId { get; set; }
        public string Name { get; set; }
        public decimal ProductionCapacity { get; set; }
        public string Code { get; set; }
        public int Type { get; set; }
        public string ImgUrl { get; set; }
        public string Notes { get; set; }
        public string Leader { get; set; }
        /// <summary>
        /// A bool, so a record reads as not disabled until it is set.
        /// </summary>
        public bool IsDisabled { get; set; }
        public int MaterialCategory { get; set; }
        public string DisplayName { get; set; }
        public long CreateBy { get; set; }
        public long ModifyBy { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
    }

    /// <summary>单条车间基础信息</summary>
    public class ShopFloorInformationResponse : ShopFloorInformationItemResponse { }
}

namespace RenneVik.CBP.Response.Information
{
    /// <summary>有效车间的可生产数据</summary>
    public class CanApplyVolumeResponse : IResponse
    {
        /// <summary>
        /// Keeps Id, Code, Type, MaterialCategory and DisplayName from the full workshop record,
        /// but holds the volume as a string, while ProductionCapacity there is a decimal.
        /// </summary>
        public long Id { get; set; }
        public string Code { get; set; }
        public int Type { get; set; }
        public int MaterialCategory { get; set; }
        public string DisplayName { get; set; }
        /// <summary>可生产方量（F4）</summary>
        public string CanApplyVolume { get; set; }
    }
}
