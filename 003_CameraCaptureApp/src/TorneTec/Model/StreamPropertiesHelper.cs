/*
 * Keeps the media encoding properties of a camera stream, given at construction, in a read-only
 * field.
 */
using Windows.Media.MediaProperties;

namespace TorneTec.Model
{
    /// <summary>
    /// カメラのストリームのプロパティ(解像度等)を扱うヘルパー
    /// </summary>
    public class StreamPropertiesHelper
    {
        private readonly IMediaEncodingProperties _properties;

        public StreamPropertiesHelper(IMediaEncodingProperties properties)
        {
            this._properties = properties;
        }
    }
}
