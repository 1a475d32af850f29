/*
 * Acts as both a SymmetricAlgorithm and its own ICryptoTransform. CreateEncryptor and
 * CreateDecryptor store the key and IV on the instance and return it, so both directions share
 * that state and run the same XOR, which applied twice restores the input.
 * PayloadCrypto.CreateAlgorithm hands it out for code 6.
 */
using System;
using System.IO;
using System.Security.Cryptography;

internal sealed class XorCipherTransform : SymmetricAlgorithm, ICryptoTransform {

	private readonly RandomNumberGenerator random;

	public XorCipherTransform()
	{
		random = RandomNumberGenerator.Create();
		// Only 128-bit keys and blocks are legal, so the base Key and IV setters accept only
		// 16-byte arrays.
		LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
		KeySize = 128;
		LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
		BlockSize = 128;
	}

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
	{
		this.Key = rgbKey;
		this.IV = rgbIV;
		return this;
	}

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
	{
		this.Key = rgbKey;
		this.IV = rgbIV;
		return this;
	}

	public override void GenerateIV()
	{
		var buff = new byte[16];
		random.GetBytes(buff);
		this.IV = buff;
	}

	public override void GenerateKey()
	{
		var buff = new byte[16];
		random.GetBytes(buff);
		this.Key = buff;
	}

	public bool CanReuseTransform { get { return true; } }

	public bool CanTransformMultipleBlocks { get { return true; } }

	public int InputBlockSize { get { return 16; } }

	public int OutputBlockSize { get { return 16; } }

	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		var keylen = Key.Length;
		var ivlen = IV.Length;
		for (var x = 0; x < inputCount; x++)
		{
			var ivByte = IV[x % ivlen];
			// The IV byte at position x modulo the IV length picks the key byte; e.g. IV[3] = 37
			// with a 16-byte key uses Key[5].
			outputBuffer[x + outputOffset] = (byte)(inputBuffer[x + inputOffset] ^ Key[ivByte % keylen]);
		}
		return inputCount;
	}

	public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		var outputBuffer = new byte[inputCount];
		this.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, 0);
		return outputBuffer;
	}
}
