using ProtoBuf;

namespace Coinage.Database.Entities;

/// <summary>
/// Base of the rows that <see cref="DbConnectionExtensions"/> maps: every table has an integer primary key "Id".
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(CoinType))]
internal abstract class EntityBase
{
    [ProtoMember(1)]
    public long Id { get; set; }
}
