// Stand-in for the BlowFishCS library: Blowfish in CBC mode through the BouncyCastle package. The
// key string's UTF-8 bytes are the key, and blocks are padded with PKCS#7 (removed on decrypt),
// the same at both ends of the game's protocol.
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCS
{
	public class BlowFish
	{
		readonly byte[] mKey;
		byte[] mIV = new byte[8];

		public BlowFish(string key)
		{
			mKey = Encoding.UTF8.GetBytes(key);
		}

		public void SetRandomIV() { mIV = RandomNumberGenerator.GetBytes(8); }
		public void SetHexIV(string hex) { mIV = Convert.FromHexString(hex); }
		public string GetHexIV() { return Convert.ToHexString(mIV).ToLowerInvariant(); }

		byte[] Run(bool encrypt, byte[] data)
		{
			PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new BlowfishEngine()), new Pkcs7Padding());
			cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(mKey), mIV));
			return cipher.DoFinal(data);
		}

		public byte[] Encrypt_CBC(byte[] data) { return Run(true, data); }
		public byte[] Decrypt_CBC(byte[] data) { return Run(false, data); }
	}
}
