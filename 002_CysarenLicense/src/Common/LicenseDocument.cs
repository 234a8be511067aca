using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Cysaren.License.Common
{
    /// <summary>
    /// The product's licence document: which product is licensed and where its key is stored.
    /// </summary>
    [DataContract]
    public class LicenseDocument
    {
        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public int ArticleNumber { get; set; }

        /// <summary>The registry key (below the machine or user hive) that holds the licence key.</summary>
        [DataMember]
        public string RegistryKey { get; set; }

        [DataMember]
        public string KeyValueName { get; set; }

        public static LicenseDocument FromJson(string pJson)
        {
            using (var lStream = new MemoryStream(Encoding.UTF8.GetBytes(pJson)))
                return (LicenseDocument)new DataContractJsonSerializer(typeof(LicenseDocument)).ReadObject(lStream);
        }
    }
}
