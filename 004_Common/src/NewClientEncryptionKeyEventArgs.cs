using System;

namespace Common {
    public class NewClientEncryptionKeyEventArgs : EventArgs {
        public byte[] m_key { get; set; }

        public NewClientEncryptionKeyEventArgs(byte[] key) {
            m_key = key;
        }
    }
}
