/*
 * Holds one skin record and converts it to and from bytes: a name, a category byte and a list of
 * vertex entries. Each entry is a uint index followed by a position. The written count is always
 * taken from VertexList, and FromBytes reads it back to decide how many entries to parse,
 * advancing by each entry's ByteCount. The copy constructor builds new SkinVertex objects, so the
 * copy's list and entries are separate from the source's.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PMDEditor
{
    class MMD_Skin : BytesConvert
    {
        /// <summary>
        /// The length of m_name.
        /// </summary>
        private const int NameBytes = 20;
        protected byte[] m_name = new byte[NameBytes];
        public string Name
        {
            get { return BytesStringProc.GetString(m_name, 0); }
            set { BytesStringProc.SetString(m_name, value, 0, 253); }
        }

        public byte Category;
        public uint VertexCount
        {
            get { return (uint)VertexList.Count; }
        }
        /// <summary>
        /// VertexCount is derived from this list, so adding or removing entries is all that is
        /// needed to change the count that gets written.
        /// </summary>
        public List<SkinVertex> VertexList = new List<SkinVertex>();

        public MMD_Skin()
        {
        }

        public MMD_Skin(MMD_Skin skin)
        {
            this.Name = skin.Name;
            this.Category = skin.Category;
            this.VertexList = new List<SkinVertex>();
            for (int i = skin.VertexList.Count, j = 0; j < i; j++)
            {
                SkinVertex sv = new SkinVertex(skin.VertexList[j]);
                this.VertexList.Add(sv);
            }
        }

        /// <summary>
        /// SkinVertex is a class, so copies need new instances. Reusing the same object would make
        /// two skins share and edit one entry.
        /// </summary>
        internal class SkinVertex : BytesConvert
        {
            public uint Index;
            public Vector Point;

            public SkinVertex()
            {
            }

            public SkinVertex(uint index, Vector point)
            {
                this.Index = index;
                this.Point = point;
            }

            public SkinVertex(SkinVertex sv)
            {
                this.Index = sv.Index;
                this.Point = sv.Point;
            }

            #region BytesConvert メンバ

            public int ByteCount
            {
                // Four bytes for Index plus the position's size, the same for every entry.
                get { return sizeof(uint) + Point.ByteCount; }
            }

            public byte[] ToBytes()
            {
                List<byte> bytes = new List<byte>();

                bytes.AddRange(BitConverter.GetBytes(Index));
                bytes.AddRange(Point.ToBytes());

                return bytes.ToArray();
            }

            public void FromBytes(byte[] bytes, int startIndex)
            {
                int uSize = sizeof(uint);
                Index = BitConverter.ToUInt32(bytes, startIndex);
                // The position starts right after the four-byte index.
                Point.FromBytes(bytes, startIndex + uSize);
            }

            #endregion
        }

        #region BytesConvert メンバ

        public int ByteCount
        {
            get
            {
                int vLenSum = 0;
                for (int i = VertexList.Count, j = 0; j < i; j++)
                {
                    vLenSum += VertexList[j].ByteCount;
                }
                // This is 20 name bytes, 4 for the count and 1 for Category, followed by the
                // entries. With no entries the result is 25.
                return NameBytes + sizeof(uint) + sizeof(byte) + vLenSum;
            }
        }

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(m_name);
            // The count is written before Category, the order FromBytes expects, even though
            // Category is declared first.
            bytes.AddRange(BitConverter.GetBytes(VertexCount));
            bytes.Add(Category);
            for (int i = VertexList.Count, j = 0; j < i; j++)
            {
                bytes.AddRange(VertexList[j].ToBytes());
            }

            return bytes.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            Array.Copy(bytes, index, m_name, 0, NameBytes);
            index += NameBytes;

            // This value alone decides how many entries the loop below reads.
            int vCount = (int)BitConverter.ToUInt32(bytes, index);
            index += sizeof(uint);
            Category = bytes[index];
            index += sizeof(byte);

            // Clearing first means a reused instance ends up with exactly vCount entries. A count
            // of zero leaves the list empty.
            VertexList.Clear();
            for (int i = 0; i < vCount; i++)
            {
                SkinVertex sv = new SkinVertex();
                sv.FromBytes(bytes, index);
                // ByteCount is read after FromBytes, so the index moves past exactly the bytes
                // just consumed.
                index += sv.ByteCount;
                VertexList.Add(sv);
            }
        }

        #endregion
    }
}
