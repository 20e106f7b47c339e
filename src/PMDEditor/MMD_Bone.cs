/*
 * Holds one bone record and converts it to and from a fixed-length byte layout. The layout is a
 * 20-byte name buffer, then Parent, To, Kind, IKNum and Position, in that order. ToBytes,
 * FromBytes and ByteCount must agree on that order and size. The copy constructor copies each
 * field, and the name goes through the Name property.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PMDEditor
{
    class MMD_Bone : BytesConvert
    {
        /// <summary>
        /// Raw name bytes, always 20 long. FromBytes fills them with a plain copy and ToBytes
        /// writes them back unchanged, so bytes after the text survive a read-write round trip.
        /// </summary>
        protected byte[] m_name = new byte[20];
        public string Name
        {
            get { return BytesStringProc.GetString(m_name, 0); }
            set { BytesStringProc.SetString(m_name, value, 0, 253); }
        }

        public short Parent;
        public ushort To;
        public byte Kind;
        public ushort IKNum;
        public Vector Position;

        public MMD_Bone()
        {
        }

        public MMD_Bone(MMD_Bone bone)
        {
            this.Name = bone.Name;
            Parent = bone.Parent;
            To = bone.To;
            Kind = bone.Kind;
            IKNum = bone.IKNum;
            Position = bone.Position;
        }

        #region BytesConvert メンバ

        public int ByteCount
        {
            // The five leading fields take 20 + 2 + 2 + 1 + 2 = 27 bytes, and the position's own
            // size is added to that.
            get { return 20 + sizeof(short) + sizeof(ushort) + sizeof(byte) + sizeof(ushort) + Position.ByteCount; }
        }

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(m_name);
            bytes.AddRange(BitConverter.GetBytes(Parent));
            bytes.AddRange(BitConverter.GetBytes(To));
            bytes.Add(Kind);
            bytes.AddRange(BitConverter.GetBytes(IKNum));
            bytes.AddRange(Position.ToBytes());

            return bytes.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            // There is no bounds check here. If fewer than 20 bytes remain from index, Array.Copy
            // throws, and BitConverter throws in the same way for the later fields.
            Array.Copy(bytes, index, m_name, 0, 20);
            index += 20;
            Parent = BitConverter.ToInt16(bytes, index);
            index += sizeof(short);
            To = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);
            Kind = bytes[index];
            index += sizeof(byte);
            IKNum = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);
            Position.FromBytes(bytes, index);
        }

        #endregion
    }
}
