/*
 * Contract for types converting to and from byte arrays.
 */
namespace PMDEditor {
	interface BytesConvert {
		int ByteCount {
			get;
		}

		byte[] ToBytes();
		void FromBytes(byte[] bytes, int startIndex);
	}

}
