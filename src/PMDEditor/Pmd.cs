/*
 * Holds a model in memory as a header plus lists of vertices, face indices, materials, bones, IK
 * entries, skins and a frame window, and converts it to and from one contiguous byte array.
 * FromBytes reads the sections in a fixed order, each list preceded by its count, and advances one
 * running index by each element's ByteCount. ToBytes writes the same order with the same count
 * widths, and ByteCount sums the same sizes, so all three must change together. Copying goes
 * through a full serialize-then-parse round trip. BytesStringProc packs Shift_JIS text into
 * fixed-width byte fields, and Vector is a three-float value with a 12-byte encoding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PMDEditor
{
    class MMD_Pmd : BytesConvert , ICloneable
    {
        public MMD_Pmd()
        {
        }

        /// <summary>
        /// Deep copy made by serializing the source and parsing the result, so nothing is shared
        /// with the source, and the copy fails wherever FromBytes would fail on those bytes.
        /// </summary>
        public MMD_Pmd(MMD_Pmd pmd)
        {
            byte[] bytes = pmd.ToBytes();
            this.FromBytes(bytes, 0);
        }

        public void Clear()
        {
            Header.Clear();
            VertexList.Clear();
            FaceList.Clear();
            MaterialList.Clear();
            BoneList.Clear();
            IKList.Clear();
            SkinList.Clear();
            FrameWindow.Clear();
        }

        public void Initialize()
        {
            // Bones must be created before the frame node, because InitializeFrameNode only adds a
            // node when BoneList is non-empty and takes its name from BoneList[0].
            this.Clear();
            InitializeBone();
            InitializeFrameNode();
        }

        public void InitializeBone()
        {
            // Leaves exactly one bone, with parent -1, so the list always has an entry at index 0
            // after this call.
            BoneList.Clear();
            MMD_Bone bone = new MMD_Bone();
            bone.Name = "センター";
            bone.Parent = -1;
            bone.Kind = 1;
            BoneList.Add(bone);
        }

        public void InitializeFrameNode()
        {
            // With no bones the node list stays empty; otherwise it gets a single node whose bone
            // list holds index 0, pointing at the first bone.
            FrameWindow.NodeList.Clear();
            if (BoneList.Count > 0)
            {
                MMD_FrameWindow.FrameNode node = new MMD_FrameWindow.FrameNode();
                node.Name = BoneList[0].Name;
                node.BoneList.Add(0);
                FrameWindow.NodeList.Add(node);
            }
        }

        public void InitializeSkin()
        {
            // Skins and the frame window's expression list are emptied together, so a caller
            // resetting skins does not need a second call.
            SkinList.Clear();
            FrameWindow.ExpressionList.Clear();
        }

        public void FromFile(string path)
        {
            // The whole file is read into memory and parsed from offset 0; disposing the reader
            // also closes the FileStream.
            using (BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read)))
            {
                int length = (int)reader.BaseStream.Length;
                byte[] bytes = reader.ReadBytes(length);
                FromBytes(bytes, 0);
            }
        }

        public int ByteCount
        {
            get
            {
                // Mirrors the ToBytes layout section by section. For an empty model: header 283
                // bytes, plus 4+4+4 for the vertex, face and material counts, plus 2+2+2 for the
                // bone, IK and skin counts, gives 301 bytes plus FrameWindow.ByteCount.
                int sumBytes = 0;
                int count = 0;
                sumBytes += Header.ByteCount;
                sumBytes += 4;
                count = this.VertexList.Count;
                for (int i = 0; i < count; i++)
                {
                    sumBytes += this.VertexList[i].ByteCount;
                }
                sumBytes += 4;
                count = this.FaceList.Count;
                for (int i = 0; i < count; i++)
                {
                    // Each face entry is one 2-byte index, so this loop adds 2 × FaceList.Count.
                    sumBytes += 2;
                }
                sumBytes += 4;
                count = this.MaterialList.Count;
                for (int i = 0; i < count; i++)
                {
                    sumBytes += this.MaterialList[i].ByteCount;
                }
                sumBytes += 2;
                count = this.BoneList.Count;
                for (int i = 0; i < count; i++)
                {
                    sumBytes += this.BoneList[i].ByteCount;
                }
                sumBytes += 2;
                count = this.IKList.Count;
                for (int i = 0; i < count; i++)
                {
                    sumBytes += this.IKList[i].ByteCount;
                }
                sumBytes += 2;
                count = this.SkinList.Count;
                for (int i = 0; i < count; i++)
                {
                    sumBytes += this.SkinList[i].ByteCount;
                }
                sumBytes += this.FrameWindow.ByteCount;
                return sumBytes;
            }
        }

        public byte[] ToBytes()
        {
            int count = 0;
            List<byte> bytes = new List<byte>();
            bytes.AddRange(Header.ToBytes());
            count = VertexList.Count;
            // Vertex, face and material counts are written as 32-bit values; bone, IK and skin
            // counts below are 16-bit, matching what FromBytes reads back.
            bytes.AddRange(BitConverter.GetBytes((uint)count));
            for (int i = 0; i < count; i++)
            {
                bytes.AddRange(VertexList[i].ToBytes());
            }
            count = FaceList.Count;
            bytes.AddRange(BitConverter.GetBytes((uint)count));
            for (int i = 0; i < count; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(FaceList[i]));
            }
            count = MaterialList.Count;
            bytes.AddRange(BitConverter.GetBytes((uint)count));
            for (int i = 0; i < count; i++)
            {
                bytes.AddRange(MaterialList[i].ToBytes());
            }
            count = BoneList.Count;
            // The cast keeps only the low 16 bits, so the bone, IK and skin lists must stay at
            // 65535 entries or fewer for the count to match the data written after it.
            bytes.AddRange(BitConverter.GetBytes((ushort)count));
            for (int i = 0; i < count; i++)
            {
                bytes.AddRange(BoneList[i].ToBytes());
            }
            count = IKList.Count;
            bytes.AddRange(BitConverter.GetBytes((ushort)count));
            for (int i = 0; i < count; i++)
            {
                bytes.AddRange(IKList[i].ToBytes());
            }
            count = SkinList.Count;
            bytes.AddRange(BitConverter.GetBytes((ushort)count));
            for (int i = 0; i < count; i++)
            {
                bytes.AddRange(SkinList[i].ToBytes());
            }
            bytes.AddRange(FrameWindow.ToBytes());
            return bytes.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;
            int count = 0;
            // The header is parsed first and its key checked before any list is touched, so a file
            // with the wrong key throws here and leaves the lists unchanged.
            Header.FromBytes(bytes, index);
            index += Header.ByteCount;
            if (!Header.IsEnableHeader())
            {
                throw new Exception("PMDファイルではありません");
            }
            // The 32-bit count is cast to int; a value above int.MaxValue becomes negative and the
            // loop reads no elements.
            count = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            VertexList.Clear();
            for (int i = 0; i < count; i++)
            {
                MMD_Vertex v = new MMD_Vertex();
                v.FromBytes(bytes, index);
                // Each element is parsed before its ByteCount is read, so the index advances by
                // the size that element reports for itself after parsing.
                index += v.ByteCount;
                VertexList.Add(v);
            }
            count = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            FaceList.Clear();
            for (int i = 0; i < count; i++)
            {
                ushort indexNum = BitConverter.ToUInt16(bytes, index);
                index += 2;
                FaceList.Add(indexNum);
            }
            count = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            MaterialList.Clear();
            for (int i = 0; i < count; i++)
            {
                MMD_Material material = new MMD_Material();
                material.FromBytes(bytes, index);
                index += material.ByteCount;
                MaterialList.Add(material);
            }
            count = BitConverter.ToUInt16(bytes, index);
            index += 2;
            BoneList.Clear();
            for (int i = 0; i < count; i++)
            {
                MMD_Bone bone = new MMD_Bone();
                bone.FromBytes(bytes, index);
                index += bone.ByteCount;
                BoneList.Add(bone);
            }
            count = BitConverter.ToUInt16(bytes, index);
            index += 2;
            IKList.Clear();
            for (int i = 0; i < count; i++)
            {
                MMD_IK ik = new MMD_IK();
                ik.FromBytes(bytes, index);
                index += ik.ByteCount;
                IKList.Add(ik);
            }
            count = BitConverter.ToUInt16(bytes, index);
            index += 2;
            SkinList.Clear();
            for (int i = 0; i < count; i++)
            {
                MMD_Skin skin = new MMD_Skin();
                skin.FromBytes(bytes, index);
                index += skin.ByteCount;
                SkinList.Add(skin);
            }
            // The final index is not returned or checked, so any bytes after the frame window are
            // ignored.
            FrameWindow.FromBytes(bytes, index);
            index += FrameWindow.ByteCount;
        }

        public object Clone()
        {
            return new MMD_Pmd(this);
        }

        /// <summary>
        /// Fixed-size header of 283 bytes: a 3-byte key, a 4-byte float version, a 20-byte model
        /// name field and a 256-byte comment field.
        /// </summary>
        internal class PMDHeader : BytesConvert
        {
            public PMDHeader()
            {
                this.Clear();
            }

            public PMDHeader(MMD_Pmd.PMDHeader header)
            {
                // Copies through a byte round trip, so the new header owns its own key, name and
                // comment arrays.
                this.FromBytes(header.ToBytes(), 0);
            }

            public void Clear()
            {
                // The key is re-encoded from the constant on every call. An empty name or comment
                // becomes a zero byte at index 0, followed by 253 in every other position.
                Encoding sjis = Encoding.GetEncoding("shift_jis");
                this.PMDKey = sjis.GetBytes(Key);
                Version = 1.0f;
                ModelName = "";
                Comment = "";
            }

            public bool IsEnableHeader()
            {
                Encoding sjis = Encoding.GetEncoding("shift_jis");
                // Decodes the three stored key bytes and compares them with the constant;
                // FromBytes relies on this check to reject non-matching data.
                return sjis.GetString(this.PMDKey) == Key;
            }

            public int ByteCount
            {
                // With the fixed array sizes this is 3 + 4 + 20 + 256 = 283.
                get { return this.PMDKey.Length + 4 + this.m_modelName.Length + this.m_comment.Length; }
            }

            public byte[] ToBytes()
            {
                byte[] bytes = new byte[ByteCount];
                int index = 0;
                Array.Copy(PMDKey, 0, bytes, index, PMDKey.Length);
                index += PMDKey.Length;
                Array.Copy(BitConverter.GetBytes(Version), 0, bytes, index, 4);
                index += 4;
                Array.Copy(m_modelName, 0, bytes, index, m_modelName.Length);
                index += m_modelName.Length;
                Array.Copy(m_comment, 0, bytes, index, m_comment.Length);
                return bytes;
            }

            public void FromBytes(byte[] bytes, int startIndex)
            {
                int index = startIndex;
                // Data is copied into the existing arrays, so their fixed lengths decide how many
                // bytes are read for each field.
                Array.Copy(bytes, index, PMDKey, 0, PMDKey.Length);
                index += PMDKey.Length;
                Version = BitConverter.ToSingle(bytes, index);
                index += 4;
                Array.Copy(bytes, index, m_modelName, 0, m_modelName.Length);
                index += m_modelName.Length;
                Array.Copy(bytes, index, this.m_comment, 0, this.m_comment.Length);
            }
            private const string Key = "Pmd";
            /// <summary>
            /// Clear replaces this array with the encoded constant; the three ASCII letters encode
            /// to three bytes in Shift_JIS, so the length stays 3.
            /// </summary>
            public byte[] PMDKey = new byte[3];
            public float Version;
            public string ModelName
            {
                // Returns the text before the first zero byte; a field with no zero byte reads as
                // an empty string.
                get { return BytesStringProc.GetString(this.m_modelName, 0); }
                // At most 19 bytes of text fit, followed by a zero terminator, and the rest of the
                // field is set to 253.
                set { BytesStringProc.SetString(this.m_modelName, value, 0, 253); }
            }

            public string Comment
            {
                get { return BytesStringProc.GetString(this.m_comment, 0); }
                set { BytesStringProc.SetString(this.m_comment, value, 0, 253); }
            }

            protected byte[] m_modelName = new byte[20];
            public byte[] m_comment = new byte[256];
        }

        public MMD_Pmd.PMDHeader Header = new MMD_Pmd.PMDHeader();
        public List<MMD_Vertex> VertexList = new List<MMD_Vertex>();
        public List<UInt16> FaceList = new List<ushort>();
        public List<MMD_Material> MaterialList = new List<MMD_Material>();
        public List<MMD_Bone> BoneList = new List<MMD_Bone>();
        public List<MMD_IK> IKList = new List<MMD_IK>();
        public List<MMD_Skin> SkinList = new List<MMD_Skin>();
        public MMD_FrameWindow FrameWindow = new MMD_FrameWindow();
    }

    class BytesStringProc
    {
        /// <summary>
        /// Fills the whole buffer with fill, copies at most buf.Length - 1 encoded bytes, then
        /// writes fix just after them. Example: a 20-byte buffer with "abc" gets a, b and c in
        /// bytes 0 to 2, fix at 3, and fill in 4 to 19. CRLF is stored as LF.
        /// </summary>
        public static void SetString(byte[] buf, string s, byte fix, byte fill)
        {
            Encoding sjis = Encoding.GetEncoding("shift_jis");
            s = s.Replace("\r\n", "\n");
            byte[] ss = sjis.GetBytes(s);
            {
                int len = buf.Length;
                for (int i = 0; i < len; i++) {buf[i] = fill;}
                int sslen = Math.Min(ss.Length, len - 1);
                int j;
                for (j = 0; j < sslen; j++) { buf[j] = ss[j]; }
                buf[j] = fix;
            }
        }

        public static string GetString(byte[] buf, byte fix)
        {
            int len = buf.Length;
            // -1 marks that no terminator was found, which makes the result an empty string.
            int fixindex = -1;
            for (int i = 0; i < len; i++)
            {
                if (buf[i] == fix)
                {
                    fixindex = i;
                    break;
                }
            }
            if (fixindex < 0)
            {
                return "";
            }
            else
            {
                Encoding sjis = Encoding.GetEncoding("shift_jis");
                string s = sjis.GetString(buf, 0, fixindex);
                if (s == null)
                {
                    return "";
                }
                else
                {
                    // Turns LF back into CRLF, reversing the conversion in SetString.
                    s = s.Replace("\n", "\r\n");
                    return s;
                }
            }
        }
    }

    struct Vector : BytesConvert
    {
        public float X;
        public float Y;
        public float Z;

        public Vector(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public void Move(float dx, float dy, float dz)
        {
            X += dx; Y += dy; Z += dz;
        }
        public void Scale(float sx, float sy, float sz)
        {
            X *= sx; Y *= sy; Z *= sz;
        }
        /// <summary>
        /// Scales about the point (dx, dy, dz) instead of the origin. Example: X = 3, dx = 1, sx =
        /// 2 gives (3 - 1) × 2 + 1 = 5.
        /// </summary>
        public void Scale(float sx, float sy, float sz, float dx, float dy, float dz)
        {
            X = (X - dx) * sx + dx; Y = (Y - dy) * sy + dy; Z = (Z - dz) * sz + dz;
        }
        public void Normalize()
        {
            // For a zero-length vector this divides 0 by 0, so every component becomes NaN.
            double l = Math.Sqrt(X * X + Y * Y + Z * Z);
            X = (float)(X / l); Y = (float)(Y / l); Z = (float)(Z / l);
        }

        public static Vector operator+(Vector v1 , Vector v2)
        {
 	        return new Vector(v1.X + v2.X , v1.Y+v2.Y , v1.Z+v2.Z);
        }

        public static Vector operator-(Vector v1 , Vector v2)
        {
 	        return new Vector(v1.X - v2.X , v1.Y-v2.Y , v1.Z-v2.Z);
        }

        public int ByteCount
        {
            // Three 4-byte floats.
            get { return 3 * 4; }
        }

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(X));
            bytes.AddRange(BitConverter.GetBytes(Y));
            bytes.AddRange(BitConverter.GetBytes(Z));
            return bytes.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int fsize = 4;
            // Reads X, Y and Z as consecutive floats at offsets 0, 4 and 8 from startIndex, the
            // same order ToBytes writes them.
            X = BitConverter.ToSingle(bytes, startIndex);
            Y = BitConverter.ToSingle(bytes, startIndex + fsize);
            Z = BitConverter.ToSingle(bytes, startIndex + fsize * 2);
        }
    }
}
