/*
 * Wraps BouncyCastle AES-GCM with a 128-bit tag under one key. Encrypt writes the ciphertext
 * followed by the tag into a caller buffer and returns the combined length. Decrypt takes that
 * combined region and returns a new plaintext array. Both reuse one cipher per thread,
 * re-initialised on every call with the given nonce and additional data.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System;

public class AesGcmHelper
{
    private const int TagBits = 128;        // 16-byte tag
    public const int TagSize = 16;
    public const int NonceSize = 12;        // 96-bit nonce

    private readonly KeyParameter keyParam;
    /// <summary>
    /// One cipher per thread, shared by every instance; the Init call in each method resets it with
    /// this instance's key, so the cached object carries nothing between calls.
    /// </summary>
    [ThreadStatic]
    private static GcmBlockCipher _cipher;

    public AesGcmHelper(byte[] key)
    {
        keyParam = new KeyParameter(key);
    }

    private static GcmBlockCipher GetCipher() {
        return _cipher ??= new GcmBlockCipher(new AesEngine());
    }

    public int Encrypt(byte[] plaintext, byte[] nonce,
                       byte[] aadSource, int aadOffset, int aadLen,
                       byte[] output, int outOffset)
    {
        var cipher = GetCipher();
        cipher.Init(true, new AeadParameters(keyParam, TagBits, nonce));
        cipher.ProcessAadBytes(aadSource, aadOffset, aadLen);
        int length = cipher.ProcessBytes(plaintext, 0, plaintext.Length, output, outOffset);
        length += cipher.DoFinal(output, outOffset + length);
        return length; // ciphertext + tag length
    }

    public byte[] Decrypt(byte[] buffer, int ctOffset, int ctLen,
                          byte[] nonce,
                          byte[] aadSource, int aadOffset, int aadLen)
    {
        var cipher = GetCipher();
        cipher.Init(false, new AeadParameters(keyParam, TagBits, nonce));
        cipher.ProcessAadBytes(aadSource, aadOffset, aadLen);
        // ctLen includes the 16-byte tag, so a 116-byte region gives a 100-byte plaintext; DoFinal
        // checks the tag and throws if it does not match.
        byte[] plaintext = new byte[ctLen - TagSize];
        int outLen = cipher.ProcessBytes(buffer, ctOffset, ctLen, plaintext, 0);
        cipher.DoFinal(plaintext, outLen);
        return plaintext;
    }
}
