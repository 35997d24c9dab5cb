namespace RenneVik
{
    /// <summary>Marks an entity of the product's own data model.</summary>
    public interface IEntity { }
}

namespace RenneVik.Attributes
{
    /// <summary>Marks a data entity class.</summary>
    public interface IDataEntity { }

    /// <summary>An entity with a long primary key.</summary>
    public interface IBaseId
    {
        long Id { get; set; }
    }

    /// <summary>Creator, filled on insert.</summary>
    public interface ICreateBy
    {
        long CreateBy { get; set; }
    }

    /// <summary>Creation time, filled on insert.</summary>
    public interface ICreateTime
    {
        DateTime CreateTime { get; set; }
    }

    /// <summary>Last modifier, filled on insert and update.</summary>
    public interface IModifyBy
    {
        long ModifyBy { get; set; }
    }

    /// <summary>Last modification time, filled on insert and update.</summary>
    public interface IModifyTime
    {
        DateTime ModifyTime { get; set; }
    }

    /// <summary>An entity belonging to a project.</summary>
    public interface IProjectId
    {
        long ProjectId { get; set; }
    }

    /// <summary>An entity belonging to an enterprise.</summary>
    public interface IOwnerId
    {
        long OwnerId { get; set; }
    }

    /// <summary>An entity with a name.</summary>
    public interface IName
    {
        string Name { get; set; }
    }

    /// <summary>An entity with notes.</summary>
    public interface INotes
    {
        string Notes { get; set; }
    }

    /// <summary>Marks a class whose table is created at start.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SysTableAttribute : Attribute { }
}
