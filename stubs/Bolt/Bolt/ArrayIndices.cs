// Stand-in for Bolt.ArrayIndices (Photon Bolt networking plug-in): plain replacement, the indices of the
// array element whose change raised a property callback (outermost first).
namespace Bolt
{
    public class ArrayIndices
    {
        readonly int[] _indices;

        public ArrayIndices(params int[] indices)
        {
            _indices = indices ?? new int[0];
        }

        public int Length { get { return _indices.Length; } }

        public int this[int index] { get { return _indices[index]; } }

        public override string ToString()
        {
            return "[" + string.Join(", ", _indices) + "]";
        }
    }
}
