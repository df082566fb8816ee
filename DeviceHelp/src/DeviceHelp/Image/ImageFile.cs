/*
 * Stores an animation as one file of encoded frames and reads frames back one at a time on demand.
 * ImageFile.ImageFileWrite appends each frame, encoded as JPEG, to a temporary file and records
 * its byte length. Save then writes an 8-byte start marker, a 25-byte header of big-endian width,
 * height, fps, frame count and data offset, a table of 4-byte frame sizes, the frame data and an
 * 8-byte end marker. LoadFile checks both markers, rebuilds each frame's offset by summing the
 * size table, and keeps the file open. The frame getters then seek and read a single frame under
 * readLock, and decode it or return it as bytes or a stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace DeviceHelp.Image
{
    /// <summary>
    ///  图片文件（用来储存动图）缺点：读取比较慢，实时性差，所以只适合来播放动画
    /// </summary>
    public class ImageFile : IDisposable
    {
        /// <summary>
        /// Upper bound checked in AddImage: a frame is refused when its encoded length plus the
        /// current temporary file length reaches this value.
        /// </summary>
        public static readonly int MaxSize = 104857600;//存储图片流,最大100mb      
        public static readonly int MaxCount = 4000;//储存数量

        /// <summary>
        /// Header size read by LoadFile and written by Save; Save fills the first 20 bytes with
        /// five 4-byte integers and leaves the remaining 5 bytes zero.
        /// </summary>
        static int headLength = 25 ;//头部总长度
        /// <summary>
        /// Marker written first by Save and required, byte for byte, at offset 0 by LoadFile.
        /// </summary>
        static  byte[] startBytes = new byte[8] { 0xFF, 0xFD, 0xFD, 0xFD, 0xFD, 0xFD, 0xFD, 0xFF  };                                                   // 文件的开头
        /// <summary>
        /// Marker written last by Save and required in the final 8 bytes of the file by LoadFile.
        /// </summary>
        static byte[] endBytes = new byte[8] { 0xFD, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFD };   

      

        /// <summary>
        ///  文件流
        /// </summary>
        FileStream fs;

        /// <summary>
        /// 是否为同一个byte数组
        /// </summary>
        /// <param name="bytes1"></param>
        /// <param name="bytes2"></param>
        /// <returns></returns>
        static bool Compare(byte[] bytes1, byte[] bytes2)
        {
            if (bytes1 == null && bytes2 != null)
            {
                return false;
            }
            if (bytes2 == null && bytes1 != null)
            {
                return false;
            }
            // Equal length is required first, then the bytes are compared in order and the first
            // mismatch returns false.
            if (bytes1.Length != bytes2.Length)
            {
                return false;
            }
            for (int i = 0; i < bytes1.Length; i++)
            {
                if (bytes1[i] != bytes2[i])
                {
                    return false;
                }
            }
            return true;
        }

      


        /// <summary>
        /// Reads up to four bytes from index as a big-endian integer, the inverse of WriteInt:
        /// bytes 00 00 01 2C give 300. If the array ends early, only the bytes present are
        /// combined.
        /// </summary>
        static int ToInt(byte[] bytes, int index)
        {
            int val = 0;
            for (int i = index; i < 4 + index; i++)
            {
                if (i >= bytes.Length)
                {
                    break;
                }
                val <<= 8;
                val |= bytes[i];
            }
            return val;
        }

        /// <summary>
        /// Writes val as four big-endian bytes at index, most significant first, so 300 becomes 00
        /// 00 01 2C; the target needs at least index + 4 bytes or Array.Copy throws.
        /// </summary>
        public static void WriteInt(byte[] bytes, int val, int index = 0)
        {
            byte[] bytes1 = new byte[4];
            bytes1[0] = (byte)((val & 0xFF000000) >> 24);
            bytes1[1] = (byte)((val & 0x00FF0000) >> 16);
            bytes1[2] = (byte)((val & 0x0000FF00) >> 8);
            bytes1[3] = (byte)((val & 0x000000FF));
            Array.Copy(bytes1, 0, bytes, index, bytes1.Length);
        }

        /// <summary>
        /// 文件绝对地址
        /// </summary>
        public string filePath { get; private set; }

        /// <summary>
        /// 图片宽度
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// 图片高度
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// 帧数
        /// </summary>
         public int Fps { get; private set; }



        /// <summary>
        /// Location of one encoded frame in the open file: its absolute byte offset and its length,
        /// both fixed when LoadFile builds the table.
        /// </summary>
        private class FilePoint
        {
            public int Size
            {
                get
                {
                    return size;
                }
            }

            public int Pos
            {
                get
                {
                    return pos;
                }
            }

            private int pos;
            private int size;
            public FilePoint(int pos, int size)
            {
                this.pos = pos;
                this.size = size;
            }
        }

        /// <summary>
        /// 单个文件指针
        /// </summary>
        List<FilePoint> points = new List<FilePoint>();

        /// <summary>
        /// Keeps the Position and Read pair on the shared stream together in every frame getter.
        /// A seek from another thread between the two would read the wrong frame.
        /// </summary>
        object readLock = new object();

        /// <summary>
        /// Private so that instances come only from LoadFile, which sets every property and the
        /// open stream.
        /// </summary>
        private ImageFile()
        {

        }

        /// <summary>
        /// Closes the frame source; after this the frame getters can no longer read frames.
        /// </summary>
        public void Dispose()
        {
            if (fs != null)
            {
                fs.Dispose();
                fs = null;
            }
        }
        /// <summary>
        /// Returns val as a new four-byte big-endian array, the same byte order that WriteInt
        /// produces.
        /// </summary>
        static byte[] ToByte(int val)
        {
            byte[] data = new byte[4];
            for (int i = 3; i >= 0; i--)
            {
                data[i] = (byte)val;
                val >>= 8;
            }
            return data;
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static ImageFile LoadFile(string filePath)
        {
            // Kept in a local until the end so the finally block closes the file on every early
            // return or exception.
            FileStream fs = null;
            try
            {
                if (File.Exists(filePath) == false)
                {
                    return null;
                }
                // Opened read-only with FileShare.Read, so other readers can still open the same
                // file while this instance holds it.
                fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                //文件头
                byte[] headBytes = new byte[headLength];
                byte[] startbytes = new byte[startBytes.Length];
                byte[] endbytes = new byte[endBytes.Length];
                //文件结尾发长度必须足够
                if (fs.Length < startBytes.Length + endBytes.Length + headLength)
                {
                    // Files shorter than 41 bytes, the two 8-byte markers plus the 25-byte header,
                    // cannot hold the fixed parts of the layout.
                    return null;
                }
                //读取开头文件
                fs.Position = 0;
                if (fs.Read(startbytes, 0, startbytes.Length) != startbytes.Length)
                {
                    return null;
                }
                //判断文件开头是否正确
                if (Compare(startbytes, startBytes) == false)
                {
                    return null;
                }
                //读取文件头
                if (fs.Read(headBytes, 0, headLength) != headLength)
                {
                    return null;
                }
                //读取文件结尾
                fs.Position = fs.Length - endBytes.Length;
                if (fs.Read(endbytes, 0, endbytes.Length) != endbytes.Length)
                {
                    return null;
                }
                //判断文件结尾是否正确
                if (Compare(endbytes, endBytes) == false)
                {
                    return null;
                }
                // The header holds five big-endian ints in this order: width, height, fps, frame
                // count and the absolute offset of the first frame's data.
                int index = 0;
                int width = ToInt(headBytes, index);
                index += 4;
                int height = ToInt(headBytes, index);
                index += 4;
                int fps = ToInt(headBytes, index);
                index += 4;
                int count = ToInt(headBytes, index);
                index += 4;
                int point = ToInt(headBytes, index);


                byte[] bytes = new byte[4];
                // The size table starts right after the header, at byte 33, with one 4-byte length
                // per frame.
                fs.Position = startBytes.Length + headLength;
                List<FilePoint> filePoints = new List<FilePoint>();
                // Offsets are rebuilt by summing sizes from the header's start offset: with start
                // 45 and sizes 100, 200 and 50, the frames sit at 45, 145 and 345.
                for (int i = 0; i < count; i++)
                {
                    if (fs.Read(bytes, 0, bytes.Length) != bytes.Length)
                    {
                        return null;
                    }
                    int size = ToInt(bytes, 0);
                    filePoints.Add(new FilePoint(point, size));
                    point += size;
                }

                ImageFile imageFile = new ImageFile();
                imageFile.Width = width;
                imageFile.Height = height;
                imageFile.points = filePoints;
                imageFile.Fps = fps;
                imageFile.fs = fs;
                imageFile.filePath = filePath;
                // The stream now belongs to the new instance; clearing the local stops the finally
                // block from closing it.
                fs = null;
                return imageFile;
            }
            catch (Exception e)
            {
                // Any I/O or parsing error is reported the same way as a bad file, with a null
                // result.
                return null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// 图片数量
        /// </summary>
        public int Count
        {
            get
            {
                return points.Count;
            }
        }


        /// <summary>
        /// Length in seconds as frame count over fps, for example 48 frames at 24 fps give 2.0;
        /// CoverPhotoPosition compares against this value.
        /// </summary>
        public float GetDuration() {
            try
            {
                return points.Count / (float)Fps;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// 获得图片
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Bitmap this[int index]
        {
            get
            {
                // Out-of-range indexes return null rather than throwing.
                if (index < 0 || index >= points.Count)
                {
                    return null;
                }
                try
                {
                    Bitmap bmp = null;
                    // The bitmap reads its stream for as long as it lives, so the stream is left
                    // open with it.
                    MemoryStream memory = new MemoryStream();
                        lock (readLock)
                        {
                            // Each frame is read whole into a buffer of its recorded size and
                            // decoded from a memory copy, so the bitmap never depends on the file
                            // stream.
                            fs.Position = points[index].Pos;
                            byte[] bytes = new byte[points[index].Size];
                            fs.Read(bytes, 0, points[index].Size);
                            memory.Write(bytes, 0, bytes.Length);
                            bmp = new Bitmap(memory);
                        }
                    

                    return bmp;
                }
                catch (Exception e)
                {
                    // Read and decode errors are printed and returned as null.
                    Console.WriteLine(e.Message);
                    return null;
                }
            }
        }



        /// <summary>
        /// Gives the same result as the indexer; the caller disposes the returned Bitmap.
        /// </summary>
        public Bitmap GetBitmap(int index) {
            try
            {
                if (index < 0 || index >= points.Count)
                {
                    return null;
                }
                lock (readLock)
                {
                    // The bitmap reads its stream for as long as it lives, so the stream is left
                    // open with it.
                    MemoryStream memory = new MemoryStream();
                    fs.Position = points[index].Pos;
                    byte[] bytes = new byte[points[index].Size];
                    fs.Read(bytes, 0, points[index].Size);
                    memory.Write(bytes, 0, bytes.Length);
                    return new Bitmap(memory);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Decodes the frame with SkiaSharp straight from the byte array, so no stream has to
        /// outlive the call; an out-of-range index or any exception gives null.
        /// </summary>
        public SkiaSharp.SKBitmap GetSKBitmap(int index)
        {
            try
            {
                if (index < 0 || index >= points.Count)
                {
                    return null;
                }
                lock (readLock)
                {

                    fs.Position = points[index].Pos;
                    byte[] bytes = new byte[points[index].Size];
                    fs.Read(bytes, 0, points[index].Size);
                    return SkiaSharp.SKBitmap.Decode(bytes);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a new MemoryStream holding the frame's encoded bytes, rewound to 0 so the caller
        /// reads from the start; the caller owns and disposes it. ImagePlayUtil hands these streams
        /// to its PlayFrame callback.
        /// </summary>
        public Stream GetImageStream(int index)
        {
            Stream stream = null;
            try
            {
                if (index < 0 || index >= points.Count)
                {
                    return null;
                }
                stream = new MemoryStream();
                lock (readLock)
                {
                    fs.Position = points[index].Pos;
                    byte[] bytes = new byte[points[index].Size];
                    fs.Read(bytes, 0, points[index].Size);
                    stream.Write(bytes, 0, bytes.Length);
                }
                stream.Position = 0;
                return stream;
            }
            catch (Exception e)
            {
                // The partly built stream is disposed before returning null so nothing is left
                // open.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
                return null;
            }
        }

        /// <summary>
        /// Decodes the frame through GetBitmap, then redraws it at (0, 0) onto a new 32bpp ARGB
        /// bitmap; the decoded intermediate is disposed on return, and only the redrawn copy goes
        /// to the caller.
        /// </summary>
        public Bitmap GetBitmapPng(int index)
        {
            try
            {
                using (var bmp = GetBitmap(index))
                {
                    if (bmp == null)
                    {
                        return null;
                    }
                    Bitmap bitmap = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.DrawImage(bmp, new Point(0, 0));
                    }
                    return bitmap;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// Returns the raw encoded bytes as stored. This method does not catch, so a read error
        /// reaches the caller.
        /// </summary>
        public byte[] GetBytes(int index) {
            if (index < 0 || index >= points.Count)
            {
                return null;
            }
            // The buffer is allocated outside the lock; only the seek and the read need to be
            // serialized.
            byte[] bytes = new byte[points[index].Size];
            lock (readLock)
            {
                fs.Position = points[index].Pos;
                fs.Read(bytes, 0, points[index].Size);
            }
            return bytes;
        }

        /// <summary>
        /// Decodes the stored frame, rotates it 90 degrees clockwise and re-encodes it with
        /// ToBytes, which writes JPEG; any failure, including a read error from GetBytes, returns
        /// null.
        /// </summary>
        public byte[] GetAngle90Bytes(int index)
        {

            try
            {
                if (index < 0 || index >= points.Count)
                {
                    return null;
                }
                byte[] bytes = GetBytes(index);
                if (bytes == null)
                {
                    return null;
                }
                using (MemoryStream memory = new MemoryStream())
                {
                    memory.Write(bytes, 0, bytes.Length);
                    using (Bitmap bmp = new Bitmap(memory))
                    {
                        bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        bytes = bmp.ToBytes();
                    }
                }
                return bytes;
            }
            catch (Exception e)
            {
                return null;
            }
        }



        /// <summary>
        /// 获得封面图片
        /// </summary>
        /// <returns></returns>
        public Bitmap GetCoverPhoto() {
            try
            {
                // Uses the frame chosen by CoverPhotoPosition; for an empty file that is 0, which
                // the indexer then rejects with null.
                int index = CoverPhotoPosition();
                if (index < 0)
                {
                    return null;
                }
                return this[index];
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Same frame choice as GetCoverPhoto, returned as a new rewound stream the caller must
        /// dispose.
        /// </summary>
        public Stream GetCoverPhotoStream() {
            try
            {
                int index = CoverPhotoPosition();
                if (index < 0)
                {
                    return null;
                }
                return this.GetImageStream(index);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public bool SaveAs(string filePath)
        {
            return true;
        }

        /// <summary>
        /// 封面坐标
        /// </summary>
        /// <returns></returns>
        private int CoverPhotoPosition()
        {
            if (Count < 0)
            {
                return -1;
            }
            // A single frame is its own cover.
            if (Count == 1)
            {
                return 0;
            }
            // Otherwise the cover is the frame at 2 seconds if the animation is longer than 2
            // seconds, else the frame at 1 second if it is longer than 1, else frame 0. 100 frames
            // at 20 fps last 5 s and give frame 40, 30 frames give 1.5 s and frame 20, and 15
            // frames give frame 0. With positive Fps the result stays below Count, because Count /
            // Fps > i implies Count > Fps * i.
            float time1 = GetDuration();
            for (int i = 2; i > 0; i--)
            {
                if (i < time1)
                {
                    return Fps * i;
                }
            }
            return 0;
        }

        /// <summary>
        /// 创建图片文件
        /// </summary>
        public class ImageFileWrite : IDisposable
        {

            /// <summary>
            /// 图片宽度
            /// </summary>
            public int Width { get; private set; }

            /// <summary>
            /// 图片高度
            /// </summary>
            public int Height { get; private set; }

            /// <summary>
            /// 数量
            /// </summary>
            List<int> sizes = new List<int>();

            /// <summary>
            /// 图片数据流
            /// </summary>
            FileStream fs;

            /// <summary>
            /// 临时文件路径
            /// </summary>
            string filePath;

            /// <summary>
            /// 默认帧数
            /// </summary>
            public int Fps { get; set; } = 20;
          //  1000 / fps 帧时间间隔


            /// <summary>
            /// 图片跟目录
            /// </summary>
            public static string path = AppDomain.CurrentDomain.BaseDirectory + "ImageFileTemp";

            /// <summary>
            /// Each read gives a new path in the ImageFileTemp folder, named with the GUID's 32 hex
            /// digits plus .temp; the folder must already exist because File.Create does not create
            /// directories.
            /// </summary>
            public static string CreatePath
            {
                get
                {
                    return Path.Combine(path, Guid.NewGuid().ToString("N") + ".temp");
                }
            }

            /// <summary>
            /// 创建图片文件
            /// </summary>
            /// <param name="width">宽度</param>
            /// <param name="height">高度</param>
            /// <param name="fps">帧数100-20,50-10,24-12,20-14,13-20,5-34</param>
            public ImageFileWrite(int width, int height, int fps = 24)
            {
              
                // The temporary file is created at once and held open; frames are appended to it
                // until Save copies them, and Dispose deletes it.
                filePath = CreatePath;
                fs = File.Create(filePath);
                this.Width = width;
                this.Height = height;
                this.Fps = fps;
            }

            /// <summary>
            /// Closes and then deletes the temporary file; a file written by Save is not touched.
            /// Errors during cleanup are swallowed.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                        fs = null;
                        File.Delete(filePath);
                    }
                }
                catch (Exception e)
                {
                  
                }
            }

            /// <summary>
            /// 移除最后一个图片
            /// </summary>
            public void Remove()
            {
                // Truncates the temporary file by the last frame's recorded length and drops that
                // length. This relies on the stream position being at the end of the file, where
                // AddImage and Save leave it. With no frames the list index throws and the catch
                // leaves everything unchanged.
                try
                {
                    if (Count < 0)
                    {
                        return;
                    }
                    int length = sizes[sizes.Count - 1];
                    fs.SetLength(fs.Position - length);
                    sizes.RemoveAt(sizes.Count - 1);
                }
                catch (Exception e)
                {
                   
                }
            }

            /// <summary>
            /// Static, so shared by every writer: the largest encoded length seen for a resized
            /// frame, printed to the console each time it grows.
            /// </summary>
            static int tMaxSize = 0;

            /// <summary>
            /// Appends one frame encoded as JPEG. Frames whose size differs from Width and Height
            /// are first stretched to fit with KiResizeImage. Returns false for null input, a full
            /// file or any exception.
            /// </summary>
            public bool AddImage(Bitmap bmp)
            {

                try
                {
                    if (bmp == null)
                    {
                        return false;
                    }
                    byte[] buffer;
                    if (bmp.Width != Width || bmp.Height != Height)
                    {
                        // Reassigning bmp makes the using dispose the resized copy, while the
                        // bitmap passed in stays with the caller.
                        using (bmp = ImageHelp.KiResizeImage(bmp, Width, Height))
                        {
                            if (bmp == null)
                            {
                                throw new Exception("格式转换失败");
                            }
                            buffer = bmp.ToBytes();
                            if (tMaxSize < buffer.Length)
                            {
                                tMaxSize = buffer.Length;
                                Console.WriteLine(buffer.Length);
                            }

                            // The frame is refused when it would bring the temporary data to
                            // MaxSize or beyond: 104,000,000 bytes already held plus a
                            // 900,000-byte frame gives 104,900,000, which is rejected.
                            if (buffer.Length + this.Size >= MaxSize)
                            {
                                return false;
                            }
                            fs.Write(buffer, 0, buffer.Length);
                            // The length is recorded only after the write, so sizes lists the
                            // frames in the same order as their bytes in the temporary file.
                            sizes.Add(buffer.Length);
                            return true;
                        }
                    }
                    else
                    { 
                        buffer = bmp.ToBytes();
                        if (buffer.Length + this.Size >= MaxSize)
                        {
                            return false;
                        }
                        fs.Write(buffer, 0, buffer.Length);
                        sizes.Add(buffer.Length);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }


            /// <summary>
            /// 数量
            /// </summary>
            public int Count
            {
                get
                {
                    return sizes.Count;
                }
            }

            /// <summary>
            /// 文件大小
            /// </summary>
            public int Size
            {
                get
                {
                    // Length of the temporary frame data alone, without header, size table or
                    // markers.
                    return (int)fs.Length;
                }
            }



            /// <summary>
            /// 保存文件
            /// </summary>
            /// <param name="path">保存路径</param>
            /// <returns></returns>
            public bool Save(string path)
            {
                // Writes the final file in the layout LoadFile expects. With two frames of 1000
                // and 1500 bytes, the data starts at 8 + 25 + 8 = 41 and the file is 41 + 2500 + 8
                // = 2549 bytes long. Nothing is written when there are no frames.
                FileStream fs2 = null;
                try
                {
                    if (Count == 0)
                    {
                        return false;
                    }

                    // OpenOrCreate followed by SetLength(0) overwrites an existing file in place;
                    // FileShare.None keeps others out while it is written.
                    using (fs2 = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        fs2.SetLength(0);//清空文件
                        //写入开头文件
                        fs2.Write(startBytes, 0, startBytes.Length);

                        //文件头
                        byte[] headbytes = new byte[headLength];
                        Array.Clear(headbytes, 0, headbytes.Length);
                        int index = 0;
                        //写入长度
                        WriteInt(headbytes, Width, index);
                        index += 4;
                        //高度
                        WriteInt(headbytes, Height, index);
                        index += 4;
                        //帧数
                        WriteInt(headbytes, Fps, index);
                        index += 4;
                        //偏移数量
                        WriteInt(headbytes, Count, index);
                        index += 4;
                        //开始位置
                        int start = startBytes.Length + headLength + Count * 4;
                        WriteInt(headbytes, start, index);
                        index += 4;
                        //写入文件头
                        fs2.Write(headbytes, 0, headLength);
                        byte[] lenBytes = new byte[4];

                        // Sizes are written in insertion order, matching the order of the data
                        // copied below, so LoadFile's running sum lands on each frame.
                        foreach (var len in sizes)
                        {
                            WriteInt(lenBytes, len, 0);
                            fs2.Write(lenBytes, 0, 4);
                        }
                        // Rewinding is needed because the stream sits at the end after the last
                        // append; CopyTo leaves it at the end again, so frames can still be added
                        // and saved afterwards.
                        fs.Position = 0;
                        fs.CopyTo(fs2);
                        //写入文件结尾
                        fs2.Write(endBytes, 0, endBytes.Length);
                      
                    }
                    return true;
                }
                catch (Exception e)
                {
                    // A partly written output file is deleted so a failed save leaves nothing at
                    // the path; errors from the delete are ignored.
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                    catch
                    {
                    }
                    return false;
                }
            }

        }
    }
}
