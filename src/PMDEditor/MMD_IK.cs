/*
 * Holds one IK record and converts it to and from bytes: the IK and target bone numbers, a bone
 * count, Range, Weight and a list of ushort entries. The count is not kept as a field of its own.
 * It is always taken from BoneList.Count and written as one byte before Range. FromBytes reads
 * that byte back to know how many two-byte entries follow, so the record's length varies with the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PMDEditor
{
    class MMD_IK : BytesConvert
    {
        public ushort IK;
        public ushort Target;

        public byte BoneCount
        {
            get { return (byte)BoneList.Count; }
        }
        public ushort Range;
        public float Weight;
        public List<ushort> BoneList = new List<ushort>();

        public MMD_IK()
        {
        }

        public MMD_IK(MMD_IK ik)
        {
            this.IK = ik.IK;
            this.Target = ik.Target;
            this.Range = ik.Range;
            this.Weight = ik.Weight;
            this.BoneList.Clear();
            // The entries are copied into this instance's own list, so later edits to either list
            // do not affect the other.
            this.BoneList.AddRange(ik.BoneList.ToArray());
        }

        #region BytesConvert メンバ

        public int ByteCount
        {
            get
            {
                // This counts three ushort fields plus one ushort per list entry, then the count
                // byte and the float. For 3 entries that is 2 * 6 + 1 + 4 = 17 bytes.
                return sizeof(ushort) * (2 + 1 + BoneList.Count) + sizeof(byte) + sizeof(float);
            }
        }

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();
            int bCount = BoneList.Count;

            bytes.AddRange(BitConverter.GetBytes(IK));
            bytes.AddRange(BitConverter.GetBytes(Target));
            bytes.Add((byte)bCount);
            bytes.AddRange(BitConverter.GetBytes(Range));
            bytes.AddRange(BitConverter.GetBytes(Weight));
            for (int i = 0; i < bCount; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(BoneList[i]));
            }

            return bytes.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            IK = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);
            Target = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);
            // The count byte sits between Target and Range, not next to the list it describes.
            int bCount = bytes[index];
            index += sizeof(byte);
            Range = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);
            Weight = BitConverter.ToSingle(bytes, index);
            index += sizeof(float);

            // The list is cleared first so that an instance can be reused for another record
            // without keeping old entries.
            BoneList.Clear();
            for (int i = 0; i < bCount; i++)
            {
                BoneList.Add(BitConverter.ToUInt16(bytes, index));
                index += sizeof(ushort);
            }
        }

        #endregion
    }
}
