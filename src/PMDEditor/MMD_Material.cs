/*
 * Holds one material record and converts it to and from a fixed 70-byte layout. The parts are
 * diffuse RGBA, shininess, specular RGB, ambient RGB, Shader, EdgeCount and a 20-byte texture
 * name. Each nested colour struct writes its floats in R, G, B (then A) order and reports its own
 * size. The outer FromBytes advances its index by those sizes, so ToBytes, FromBytes and ByteCount
 * must list the parts in the same order. Clone and the copy constructor both produce independent
 * instances, and they differ only in how the texture name is carried over.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace PMDEditor
{
    class MMD_Material : BytesConvert, ICloneable
    {
        public ColorARGB Diffuse;
        public float Shininess;
        public ColorRGB Specular;
        public ColorRGB Ambient;

        public ushort Shader;
        public uint EdgeCount;
        /// <summary>
        /// Raw texture name bytes, always 20 long. FromBytes fills them with a plain copy and
        /// ToBytes writes them back unchanged.
        /// </summary>
        protected byte[] m_textureFileName = new byte[20];
        public string TextureFileName
        {
            get { return BytesStringProc.GetString(m_textureFileName, 0); }
            set { BytesStringProc.SetString(m_textureFileName, value, 0, 253); }
        }

        public bool IsShade
        {
            // This is true whenever the high byte of Shader is non-zero. For example, 256 (0x0100)
            // gives true and 255 gives false.
            get { return Shader > 255; }
        }

        public MMD_Material()
        {
        }

        public MMD_Material(MMD_Material material)
        {
            // The colour fields are structs, so these assignments copy their values rather than
            // share them.
            Diffuse = material.Diffuse;
            Specular = material.Specular;
            Ambient = material.Ambient;
            Shininess = material.Shininess;
            Shader = material.Shader;
            EdgeCount = material.EdgeCount;
            // Here the name goes through GetString and SetString, whereas Clone copies the raw 20
            // bytes.
            this.TextureFileName = material.TextureFileName;
        }

        internal struct ColorARGB : BytesConvert
        {
            public float R;
            public float G;
            public float B;
            public float A;

            #region BytesConvert メンバ

            public int ByteCount
            {
                // Four floats, 16 bytes.
                get { return sizeof(float) * 4; }
            }

            public byte[] ToBytes()
            {
                List<byte> bytes = new List<byte>();

                bytes.AddRange(BitConverter.GetBytes(R));
                bytes.AddRange(BitConverter.GetBytes(G));
                bytes.AddRange(BitConverter.GetBytes(B));
                bytes.AddRange(BitConverter.GetBytes(A));

                return bytes.ToArray();
            }

            /// <summary>
            /// Reads four consecutive floats at offsets 0, 4, 8 and 12 from startIndex. The caller
            /// then advances by ByteCount.
            /// </summary>
            public void FromBytes(byte[] bytes, int startIndex)
            {
                int fSize = sizeof(float);
                R = BitConverter.ToSingle(bytes, startIndex);
                G = BitConverter.ToSingle(bytes, startIndex + fSize);
                B = BitConverter.ToSingle(bytes, startIndex + fSize * 2);
                A = BitConverter.ToSingle(bytes, startIndex + fSize * 3);
            }

            #endregion
        }

        internal struct ColorRGB : BytesConvert
        {
            public float R;
            public float G;
            public float B;

            #region BytesConvert メンバ

            public int ByteCount
            {
                // Three floats, 12 bytes. Unlike ColorARGB there is no alpha.
                get { return sizeof(float) * 3; }
            }

            public byte[] ToBytes()
            {
                List<byte> bytes = new List<byte>();

                bytes.AddRange(BitConverter.GetBytes(R));
                bytes.AddRange(BitConverter.GetBytes(G));
                bytes.AddRange(BitConverter.GetBytes(B));

                return bytes.ToArray();
            }

            public void FromBytes(byte[] bytes, int startIndex)
            {
                int fSize = sizeof(float);
                R = BitConverter.ToSingle(bytes, startIndex);
                G = BitConverter.ToSingle(bytes, startIndex + fSize);
                B = BitConverter.ToSingle(bytes, startIndex + fSize * 2);
            }

            #endregion
        }

        #region BytesConvert メンバ

        public int ByteCount
        {
            get
            {
                // The total is 16 + 4 + 12 + 12 + 2 + 4 + 20 = 70 bytes, the same for every
                // material.
                return Diffuse.ByteCount + sizeof(float) + Specular.ByteCount + Ambient.ByteCount +
                    sizeof(ushort) + sizeof(uint) + 20;
            }
        }

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Diffuse.ToBytes());
            // BitConverter uses the machine's byte order, so the floats and integers here are
            // little-endian only on little-endian hardware.
            bytes.AddRange(BitConverter.GetBytes(Shininess));
            bytes.AddRange(Specular.ToBytes());
            bytes.AddRange(Ambient.ToBytes());
            bytes.AddRange(BitConverter.GetBytes(Shader));
            bytes.AddRange(BitConverter.GetBytes(EdgeCount));
            bytes.AddRange(m_textureFileName);

            return bytes.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            // Diffuse is a struct field, so calling FromBytes on it fills this field in place. The
            // index then moves on by the struct's fixed size.
            Diffuse.FromBytes(bytes, index);
            index += Diffuse.ByteCount;
            Shininess = BitConverter.ToSingle(bytes, index);
            index += sizeof(float);
            Specular.FromBytes(bytes, index);
            index += Specular.ByteCount;
            Ambient.FromBytes(bytes, index);
            index += Ambient.ByteCount;
            Shader = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);
            EdgeCount = BitConverter.ToUInt32(bytes, index);
            index += sizeof(uint);

            // The texture name is the last 20 bytes of the record, so this copy ends the read. It
            // throws if fewer than 20 bytes remain.
            Array.Copy(bytes, index, m_textureFileName, 0, 20);
        }

        #endregion

        #region ICloneable メンバ

        public object Clone()
        {
            MMD_Material material = new MMD_Material();

            material.Diffuse = this.Diffuse;
            material.Shininess = this.Shininess;
            material.Specular = this.Specular;
            material.Ambient = this.Ambient;
            material.Shader = this.Shader;
            material.EdgeCount = this.EdgeCount;
            // Copies the raw buffer into the new instance's own array, so the two materials do not
            // share name bytes.
            Array.Copy(m_textureFileName, 0, material.m_textureFileName, 0, 20);

            return material;
        }

        #endregion
    }
}
