/*
 * Declares read-only vector contracts over value-type components, with two- and three-dimensional
 * forms adding named axis properties and, in three dimensions, a length.
 */
namespace Zalvedor.Core.Geo
{
    public interface IVector<out T> where T: struct
    {
        T[] Components { get; }
    }

    public interface IVector2D<out T>: IVector<T> where T: struct
    {
        T X { get; }
        T Y { get; }
    }

    public interface IVector3D<out T> : IVector<T> where T : struct
    {
        T X { get; }
        T Y { get; }
        T Z { get; }

        T Length { get; }
    }
}
