/*
 * Turns JSON response text into image data: one method decodes a single Base64 image field into
 * bytes, and the other maps a JSON array to pairs of sequence number and image GUID. The class
 * keeps no state, and Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using Dorveren.PropMgmt.QuickTask.Model;
using System.Json;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
    public class EntityImagesService : IDisposable
    {
        public EntityImagesService()
        {

        }

        public Byte[] GetImageFromJson(string sResponseMessage)
        {
            JsonValue json = JsonValue.Parse(sResponseMessage);          

            // Convert.FromBase64String throws FormatException when the field text is not valid
            // Base64.
            return json != null ? Convert.FromBase64String((string)json["Base64EncodedImage"]) : null;
        }

        public List<EntityImages> GetImagesMetaData(string sResponseMessage)
        {
            List<EntityImages> EntityImages = null;
            JsonValue json = JsonValue.Parse(sResponseMessage);

            if (json != null)
            {
                if (EntityImages == null)
                {
                    EntityImages = new List<EntityImages>();
                }
                // Walks the parsed array by index, so an empty array gives an empty list rather
                // than null.
                for (int i = 0; i <= json.Count - 1; i++)
                {
                    EntityImages.Add(new EntityImages
                    {
                        SeqNo = (int)json[i]["SeqNo"],
                        ImageGUID = (string)json[i]["ImageGUID"]
                    });
                }
            }
            return EntityImages;
        }

        public void Dispose()
        {
           
        }        
    }    
}
