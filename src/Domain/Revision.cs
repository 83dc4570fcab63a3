using System;

namespace Archiver.Domain
{
  /// <summary>
  /// Identity is by Id only; Name, Description and CreationTime do not affect equality or hashing.
  /// </summary>
  public class Revision
  {
    /// <summary>
    /// The Id should be the identity for a revision. Revisions with the same id will be
    /// regarded as one, even if all other properties differ.
    /// </summary>
    public Revision(string id, string name, DateTime dateTime, string description = null)
    {
      // Whitespace-only ids and names are rejected too, though the exception type says null.
      if (string.IsNullOrWhiteSpace(id)) { throw new ArgumentNullException(nameof(id)); }
      if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentNullException(nameof(name)); }

      Id = id;
      Name = name;
      Description = description;
      CreationTime = dateTime;
    }

    public string Id { get; private set; }

    public string Name { get; private set; }

    public string Description { get; private set; }

    public DateTime CreationTime { get; private set; }

    /// <summary>
    /// Exact type match is required, so a subclass instance never equals a base Revision with the
    /// same Id.
    /// </summary>
    public override bool Equals(object obj)
    {
      // checking null object
      if (obj == null)
        return false;

      // checking object type
      if (GetType() != obj.GetType())
        return false;

      var other = (Revision)obj;

      return Id.Equals(other.Id);
    }

    public bool Equals(Revision other)
    {
      // Routes through the object overload so both paths share one rule.
      return Equals((object)other);
    }

    public override int GetHashCode()
    {
      // overflow in unchecked contect means overflow is allowed, it does not throw an exception
      unchecked
      {
        int hash = 17;
        // Must use only Id, matching Equals, or equal revisions would land in different hash
        // buckets.
        hash = hash * 59 + Id.GetHashCode();
        return hash;
      }
    }

    public override string ToString()
    {
      // A null Description prints as empty after the trailing comma.
      return $"{Name}, '{CreationTime}', {Description}";
    }
  }
}
