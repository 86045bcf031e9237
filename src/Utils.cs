/*
 * Encrypts bytes, or the low byte of each string character, into uppercase hex with two digits per
 * byte, and decrypts such hex back. A 16-bit running salt starts at the key. Each byte is XORed
 * with the salt's high byte, and the salt is then advanced from the ciphertext byte using C1 and
 * C2. Because both directions advance from the ciphertext byte, decryption rebuilds the same salt
 * sequence when the key, C1 and C2 match.
 */
using System;

namespace Swiss {
	internal class SaltAndKeys {
		public SaltAndKeys() {
			CryptKey = 0;
			C1 = 0;
			C2 = 0;
		}
		public SaltAndKeys(int CryptKey, int C1, int C2)
			: this() {
			this.CryptKey = CryptKey;
			this.C1 = C1;
			this.C2 = C2;
		}

		public int C1 { get; set; }
		public int C2 { get; set; }
		public int CryptKey { get; set; }
	}

	internal class EncryptIt : IDisposable {
		private SaltAndKeys SandKs;
		public EncryptIt(SaltAndKeys SaltnKeys) {
			// Copies the values, so later changes to the caller's object do not affect this
			// instance.
			SandKs = new SaltAndKeys(SaltnKeys.CryptKey, SaltnKeys.C1, SaltnKeys.C2);
		}
		public EncryptIt(int CryptKey, int C1, int C2) {
			SandKs = new SaltAndKeys(CryptKey, C1, C2);
		}
		public string Decrypt(string value) {
			return Decrypt(value, SandKs.CryptKey);
		}
		public string Decrypt(string value, int key) {
			CheckSaltAndKeys();
			// An odd-length string drops its last character, since only whole hex pairs are read.
			byte[] b = new byte[value.Length / 2];
			for (int i = 0; i < value.Length / 2; i++) {
				b[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
			}

			string result = "";
			long salt = key;
			foreach (byte ch in b) {
				result += DecryptChar(ch, ref salt);
			}
			return result;
		}
		public void Decrypt(string value, ref byte[] result) {
			Decrypt(value, SandKs.CryptKey, ref result);
		}
		public void Decrypt(string value, int key, ref byte[] result) {
			CheckSaltAndKeys();
			byte[] bytes = new byte[value.Length / 2];
			for (int i = 0; i < value.Length / 2; i++) {
				bytes[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
			}

			result = new byte[bytes.Length];
			long salt = key;
			for (int i = 0; i < bytes.Length; i++) {
				result[i] = (byte)DecryptChar(bytes[i], ref salt);
			}
		}
		public void Dispose() { }
		public string Encrypt(string value) {
			return Encrypt(value, SandKs.CryptKey);
		}

		public string Encrypt(string value, int key) {
			CheckSaltAndKeys();
			string result = "";
			long salt = key;
			foreach (char ch in value) {
				// The cast keeps only the low 8 bits of each character, so characters above 255 do
				// not survive a round trip.
				result += EncryptChar((byte)ch, ref salt);
			}
			return result;
		}

		public string Encrypt(byte[] value) {
			return Encrypt(value, SandKs.CryptKey);
		}

		public string Encrypt(byte[] value, int key) {
			CheckSaltAndKeys();
			string result = "";
			long salt = key;
			foreach (byte ch in value) {
				result += EncryptChar(ch, ref salt);
			}
			return result;
		}

		internal void CheckSaltAndKeys() {
			// These checks run only in debug builds; release builds go on with zero values.
			System.Diagnostics.Debug.Assert(SandKs.CryptKey != 0, "CryptKey cannot be zero, please change this default value!");

			System.Diagnostics.Debug.Assert(SandKs.C1 != 0, "C1 cannot be zero, please change this default value!");

			System.Diagnostics.Debug.Assert(SandKs.C2 != 0, "C2 cannot be zero, please change this default value!");
		}

		private char DecryptChar(byte ch, ref long salt) {
			char d = (char)(ch ^ (salt >> 8));
			// Here ch is the ciphertext byte, the same value that EncryptChar feeds in as e, so
			// both sides stay in step.
			salt = ((ch + salt) * SandKs.C1 + SandKs.C2) % 65536;
			return d;
		}
		private string EncryptChar(byte ch, ref long salt) {
			// Example: with salt 0x1234 and byte 0x41, the result is 0x41 ^ 0x12 = 0x53, emitted
			// as "53".
			byte e = (byte)(ch ^ (salt >> 8));
			salt = ((e + salt) * SandKs.C1 + SandKs.C2) % 65536;
			return e.ToString("X2");
		}
	}
}
