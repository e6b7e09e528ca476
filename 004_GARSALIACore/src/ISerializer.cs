/*
 * Contract for writing an object graph to a stream and reading it back.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GARSALIA.Core
{
    public interface ISerializer
    {
        void Serialize(Stream stream, object graph);
        /// <summary>
        /// Only reference types can be requested.
        /// </summary>
        TType Deserialize<TType>(Stream stream) where TType : class;
    }
}
