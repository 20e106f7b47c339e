using System;

namespace VmdData
{
    /// <summary>
    /// One morph key: the morph name, the frame number and the weight, 23 bytes in the file.
    /// </summary>
    class VmdSkin : ICloneable
    {
        public string Name = "";
        public int FrameIndex;
        public float Value;

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
