// Stand-in of XNA's MediaLibrary: SavePicture writes the picture into a "MediaLibrary" folder of the isolated store.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using PhoneStub;

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary : IDisposable
    {
        public void SavePicture(string name, byte[] imageBuffer)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("MediaLibrary");
                using (var s = new IsolatedStorageFileStream("MediaLibrary/" + name, FileMode.Create, store)) s.Write(imageBuffer, 0, imageBuffer.Length);
            }
            Handset.Print("[MediaLibrary] saved picture " + name + " (" + imageBuffer.Length + " bytes)");
        }

        public void Dispose() { }
    }
}
