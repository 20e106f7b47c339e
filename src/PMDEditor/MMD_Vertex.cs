/*
 * Holds one vertex record and converts it to and from bytes: position, normal, texture
 * coordinates, two bone numbers, a weight byte and a flag byte. The byte layout is Position,
 * Normal, Texture, Bone[0], Bone[1], Weight, Flag. ToBytes and FromBytes both use that order,
 * which differs from the order the fields are declared in. Every vertex has the same length, so
 * ByteCount does not depend on the field values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PMDEditor
{
    class MMD_Vertex : BytesConvert
    {
        public Vector Position;
        public Vector Normal;
        public TexturePosition Texture;
        public byte Weight;
        public byte Flag;
        /// <summary>
        /// This array always has two entries. The copy constructor and FromBytes write into it
        /// rather than replacing it.
        /// </summary>
        public ushort[] Bone = new ushort[2];

        public MMD_Vertex()
        {
        }

        public MMD_Vertex(MMD_Vertex vertex)
        {
            Position = vertex.Position;
            Normal = vertex.Normal;
            // TexturePosition is a struct, so this assignment copies both coordinates.
            Texture = vertex.Texture;
            // The elements are copied into this instance's own two-element array, so the copy does
            // not share Bone with the source.
            Bone[0] = vertex.Bone[0];
            Bone[1] = vertex.Bone[1];
            Weight = vertex.Weight;
            Flag = vertex.Flag;
        }

        internal struct TexturePosition : BytesConvert
        {
            public float U, V;

            public TexturePosition(float u, float v)
            {
                U = u;
                V = v;
            }

            #region BytesConvert メンバ

            public int ByteCount
            {
                // Two floats, 8 bytes.
                get { return sizeof(float) * 2; }
            }

            public byte[] ToBytes()
            {
                List<byte> bytes = new List<byte>();

                bytes.AddRange(BitConverter.GetBytes(U));
                bytes.AddRange(BitConverter.GetBytes(V));

                return bytes.ToArray();
            }

            public void FromBytes(byte[] bytes, int startIndex)
            {
                int fSize = sizeof(float);
                U = BitConverter.ToSingle(bytes, startIndex);
                V = BitConverter.ToSingle(bytes, startIndex + fSize);
            }

            #endregion
        }

        #region BytesConvert メンバ

        public int ByteCount
        {
            get
            {
                // On top of the two vectors' sizes, the texture pair adds 8 bytes, the two bone
                // numbers add 4, and Weight and Flag add 2 more.
                return Position.ByteCount + Normal.ByteCount + Texture.ByteCount +
                    sizeof(ushort) * 2 + sizeof(byte) * 2;
            }
        }

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Position.ToBytes());
            bytes.AddRange(Normal.ToBytes());
            bytes.AddRange(Texture.ToBytes());

            // The bone numbers come before Weight and Flag in the bytes, and FromBytes reads them
            // in that same order.
            bytes.AddRange(BitConverter.GetBytes(Bone[0]));
            bytes.AddRange(BitConverter.GetBytes(Bone[1]));

            bytes.Add(Weight);
            bytes.Add(Flag);

            return bytes.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            Position.FromBytes(bytes, index);
            index += Position.ByteCount;
            Normal.FromBytes(bytes, index);
            index += Normal.ByteCount;
            Texture.FromBytes(bytes, index);
            index += Texture.ByteCount;

            Bone[0] = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);
            Bone[1] = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);

            Weight = bytes[index];
            index += sizeof(byte);
            // Flag is the last byte of the record. Reading it throws if the array ends before it.
            Flag = bytes[index];
        }

        #endregion
    }
}
