/*
 * Converts between JSON text and objects with DataContractJsonSerializer, passing UTF-8 bytes
 * through a MemoryStream in both directions. Parse hides any failure, including null or malformed
 * input, behind default(T), while Stringify lets errors propagate.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;

namespace SqliteDAO.Utility
{
    public class JsonSerializer
    {
        public static T Parse<T>(string jsonString)
        {
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {

                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);

                }
            }
            catch
            {
                return default(T);
            }
        }
        public static string Stringify(Object jsonObject)
        {
            using (var stream = new MemoryStream())
            {
                // The runtime type selects the contract, so a derived object serialises its own
                // members; a null jsonObject throws NullReferenceException at GetType.
                new DataContractJsonSerializer(jsonObject.GetType()).WriteObject(stream, jsonObject);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
