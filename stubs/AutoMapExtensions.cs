// Stand-in for the maker's GALREVAN.Framework (stubs/): only the members this library calls.
namespace GALREVAN.Framework.Common
{
    public static class AutoMapExtensions
    {
        /// <summary>
        /// Returns a new TDest with the same-named public properties copied from source.
        /// </summary>
        public static TDest AutoMap<TSource, TDest>(this TSource source) where TDest : new()
        {
            var destination = new TDest();
            foreach (var sourceProperty in typeof(TSource).GetProperties())
            {
                var destinationProperty = typeof(TDest).GetProperty(sourceProperty.Name);
                if (sourceProperty.CanRead && destinationProperty != null && destinationProperty.CanWrite)
                {
                    destinationProperty.SetValue(destination, sourceProperty.GetValue(source));
                }
            }

            return destination;
        }
    }
}
