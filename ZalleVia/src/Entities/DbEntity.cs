using System.Linq;

namespace ZalleVia.Entities
{
  /// <summary>
  /// A record read by Db.GetDbEntity/GetDbEntities: public properties are filled from the columns of
  /// the same name. Each entity gives its base SELECT, and SelectSQL filters it by the given
  /// (column, value) tuples, each bound as the parameter of the same name.
  /// </summary>
  public abstract class DbEntity {

    protected abstract string BaseSQL { get; }

    public virtual string SelectSQL(params (string, object?)[] p) {
      string where = p.Length == 0 ? "" : " WHERE " + string.Join(" AND ", p.Select(x => $"X.{x.Item1} = @{x.Item1}"));
      return $"SELECT * FROM ({BaseSQL}) X{where} ORDER BY X.ID";
    }
  }
}
