/*
 * Four floats, x, y, z and w, held together as one value type.
 */
namespace Obvoto.BaseClasses
{
	public struct VECTOR_4F
	{
		public float x;
		public float y;
		public float z;
		public float w;
	}
}
