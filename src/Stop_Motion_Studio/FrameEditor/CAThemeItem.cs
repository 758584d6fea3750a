/*
 * A plain data record that keeps a bitmap, its storage file, a name and a string-keyed object
 * dictionary together.
 */
using System;
using System.Collections.Generic;
using Windows.Graphics.Imaging;
using Windows.Storage;

namespace Stop_Motion_Studio.FrameEditor
{
    public class CAThemeItem
    {
        public Dictionary<String, Object> dp3;
        public SoftwareBitmap bitmap;
        public StorageFile file;
        public string name;
    }
}
