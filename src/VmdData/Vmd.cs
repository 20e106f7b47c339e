/*
 * Serializes a model name and a list of morph keys into one motion-file byte array. The layout is
 * a 30-byte header, a 20-byte model name, and then four counted sections, of which only the morph
 * section holds records. Each morph record is 23 bytes (a 15-byte name, a uint frame and a float
 * weight), so n keys give 66 + 23n bytes. BitConverter writes the numbers in the machine's byte
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PMDEditor;

namespace VmdData
{
    /// <summary>
    /// Motion file holding morph keys only; the bone, camera and light sections are written empty.
    /// </summary>
    class Vmd
    {
        private const string Key = "Vocaloid Motion Data 0002";

        public string ModelName = "";
        public List<VmdSkin> SkinList = new List<VmdSkin>();

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();

            // 30 header bytes: the key text, then zeros.
            byte[] header = new byte[30];
            byte[] key = Encoding.ASCII.GetBytes(Key);
            Array.Copy(key, header, key.Length);
            bytes.AddRange(header);
            bytes.AddRange(GetNameBytes(ModelName, 20));
            // bone keys
            bytes.AddRange(BitConverter.GetBytes((uint)0));

            int count = SkinList.Count;
            bytes.AddRange(BitConverter.GetBytes((uint)count));
            for (int i = 0; i < count; i++)
            {
                bytes.AddRange(GetNameBytes(SkinList[i].Name, 15));
                bytes.AddRange(BitConverter.GetBytes((uint)SkinList[i].FrameIndex));
                bytes.AddRange(BitConverter.GetBytes(SkinList[i].Value));
            }

            // camera keys, light keys
            bytes.AddRange(BitConverter.GetBytes((uint)0));
            bytes.AddRange(BitConverter.GetBytes((uint)0));
            return bytes.ToArray();
        }

        /// <summary>
        /// Returns a zero-filled array of exactly length bytes, so every name field keeps its fixed
        /// width whatever SetString puts into it.
        /// </summary>
        private static byte[] GetNameBytes(string name, int length)
        {
            byte[] buf = new byte[length];
            BytesStringProc.SetString(buf, name, 0, 253);
            return buf;
        }
    }
}
