/*
 * Reads a UTF-8 JSON file into an object of the requested type, and turns any object back into a
 * JSON string. Both directions use DataContractJsonSerializer, so the types must follow its
 * data-contract rules.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace TorneTec.Model
{
    /// <summary>
    /// 共通的なクラスをまとめたユーティリティクラス
    /// </summary>
    public class CommonUtil
    {
        /// <summary>
        /// Jsonファイルをオブジェクトにする
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static T ConvertJsonToObject<T>(string filePath)
        {
            var jsonValue = "";

            // The whole file is read as text first, then re-encoded to UTF-8 bytes, because the
            // serializer reads from a stream.
            using (var sr = new System.IO.StreamReader(filePath, System.Text.Encoding.GetEncoding("UTF-8")))
            {
                jsonValue = sr.ReadToEnd();
            }

            var serializer = new DataContractJsonSerializer(typeof(T));

            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonValue)))
            {
                // メモリ上のJSONを対象クラスのインスタンスに変換する
                return (T)serializer.ReadObject(ms);
            }
        }

        public static string SerializeObjectToJson(object obj)
        {
            using (var stream = new MemoryStream())
            {
                // The serializer uses the object's runtime type rather than the declared one, so
                // derived members are written too.
                var serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(stream, obj);


                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
