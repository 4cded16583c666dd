// Stand-in for the maker's LANNOLOR.Mike1D libraries (Generic and ResultDataAccess):
// the quantity interface with a plain implementation, the data-item interface and ItemTypeGroup.
using LANNOLOR.Generic.MikeZero.EUM;

namespace LANNOLOR.Mike1D.Generic
{
    public interface IQuantity
    {
        string Id { get; }
        string Description { get; }
        eumQuantity EumQuantity { get; }
    }

    /// <summary>A quantity; equal to every quantity with the same id.</summary>
    public class Quantity : IQuantity
    {
        public Quantity(string id, string description, eumQuantity eumQuantity)
        {
            Id = id;
            Description = description ?? id;
            EumQuantity = eumQuantity;
        }

        public string Id { get; }
        public string Description { get; }
        public eumQuantity EumQuantity { get; }

        public override bool Equals(object obj) => obj is IQuantity q && q.Id == Id;
        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
        public override string ToString() => Description;
    }
}

namespace LANNOLOR.Mike1D.ResultDataAccess
{
    public interface IDataItem
    {
        double GetValue(int timeStep, int element);
    }

    public enum ItemTypeGroup
    {
        Reach = 1,
        Global = 2,
        Grid = 3,
    }
}
