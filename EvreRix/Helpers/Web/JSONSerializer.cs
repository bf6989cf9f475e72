/*
 * Round-trips instances of a data-contract type through JSON text, using
 * DataContractJsonSerializer with UTF-8 encoding.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EvreRix.Helpers.Web
{
  public class JSONSerializer<TType> where TType : class
  {
    public static string Serialize(TType instance)
    {
      DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TType));
      using (MemoryStream stream = new MemoryStream())
      {
        serializer.WriteObject(stream, instance);
        return Encoding.UTF8.GetString(stream.ToArray());
      }
    }

    public static TType Deserialize(string json)
    {
      using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
      {
        var serializer = new DataContractJsonSerializer(typeof(TType));

        // The "as" cast yields null rather than throwing if the read object is not a TType, while
        // malformed JSON still throws from ReadObject.
        return serializer.ReadObject(stream) as TType;
      }
    }
  }
}
