/*
 * Wraps a DirectSound device bound to a window control, creates sound buffers from files on it,
 * and releases the device on dispose.
 */
using System;
using System.Windows.Forms;

using Microsoft.DirectX.DirectSound;


namespace CommonLib.DXSound {
	class MDXSoundManager : IDisposable {
		public Device Device {
			get {
				return m_dev;
			}
		}

		protected Device m_dev = null;

		public MDXSoundManager(Control owner) {
			m_dev = new Microsoft.DirectX.DirectSound.Device();
			m_dev.SetCooperativeLevel( owner, CooperativeLevel.Normal );
		}

		public SecondaryBuffer GetSecondaryBuffer(string path) {
			// Each call loads a new buffer from the file at path on this manager's device.
			return new SecondaryBuffer( path, m_dev );
		}

		public void Dispose() {
			if (m_dev != null) {
				m_dev.Dispose();
			}
		}
	}


}
