/*
 * Encrypts and decrypts byte arrays and files with Rijndael. It turns a password string into a
 * 256-bit key and a 128-bit IV through PasswordDeriveBytes, salted with the password's length, and
 * it can also scramble data by XOR with one fixed byte. The Hidden overloads pass the class's
 * built-in key constant, so their output can be read back by the matching Hidden overload or by
 * giving the same key to the explicit-key methods. Each crypto method builds its own cipher and
 * transform per call and shares only the two constants. Data is pulled through a read-mode
 * CryptoStream and copied out in passes of at most C_CHUNK bytes, and the public methods rethrow
 * any exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace vallarex.storm.utility
{
    /// <summary>
    /// The class has no instance fields, so one instance can serve any number of calls in any
    /// order.
    /// </summary>
    public class CryptoFile : IDisposable
    {
        /// <summary>
        /// This is the key string for every Hidden overload. Its character count also sets the
        /// salt, so data written by the Hidden methods with one value cannot be decrypted by them
        /// after it changes.
        /// </summary>
        private const string C_CRYPT = "<encryption-key>";
        /// <summary>
        /// Caps each read pass at 2,097,152 bytes (2 MiB). Inputs smaller than this use a pass the
        /// size of the whole input instead.
        /// </summary>
        private const int C_CHUNK = 2097152;


        public void Dispose()
        {
            // The class owns nothing to release, so disposing only asks the runtime for a full
            // garbage collection.
            GC.Collect();
        }


        #region File Crypt

        /// <summary>
        /// Crypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileCryptHidden(string inputFile, string outputFile)
            => FileCrypt(inputFile, C_CRYPT, outputFile);

        /// <summary>
        /// Crypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileCryptHidden(byte[] inputFile, string outputFile)
            => FileCrypt(inputFile, C_CRYPT, outputFile);

        /// <summary>
        /// Crypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <returns>Encrypted data</returns>
        public byte[] FileCryptHidden(byte[] inputFile)
            => FileCrypt(inputFile, C_CRYPT);

        /// <summary>
        /// Crypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="key">Key</param>
        /// <returns>Encrypted data</returns>
        public byte[] FileCrypt(byte[] inputFile, string key)
        {
            // Stays null only if an exception escapes, and the catch rethrows it, so a normal
            // return always carries the encrypted bytes.
            byte[] result = null;

            try
            {
                var cipher = new RijndaelManaged();
                // The salt is the ASCII digits of the key's character count: a 16-character key
                // gives the two bytes '1' and '6'. Every encrypt and decrypt method computes it
                // the same way, so both sides derive the same key and IV. A null key throws a
                // NullReferenceException here.
                byte[] saltBytes = Encoding.ASCII.GetBytes(key.Length.ToString());

                var pdb = new PasswordDeriveBytes(key, saltBytes);
                // Both GetBytes calls read consecutive output from the same deriver. The first 32
                // bytes become the AES-256 key and the next 16 the IV, and the decrypt methods
                // take them in the same order. RijndaelManaged defaults to a 128-bit block, CBC
                // mode and PKCS7 padding.
                var transform = cipher.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16));

                // The CryptoStream reads plaintext from the array and yields ciphertext. PKCS7
                // padding rounds the ciphertext up to the next multiple of 16 bytes, so a 10-byte
                // input gives 16 bytes and a 16-byte input gives 32.
                using (var inputMemory = new MemoryStream(inputFile))
                using (var outFs = new CryptoStream(inputMemory, transform, CryptoStreamMode.Read))
                {
                    // The pass size is the input length capped at C_CHUNK, so small inputs get a
                    // scratch buffer no bigger than themselves.
                    int d = (inputFile.Length > C_CHUNK ? C_CHUNK : inputFile.Length);
                    // This value stays 0, so every pass reads into, and writes from, the start of
                    // the scratch buffer.
                    int lenghtRead = 0;

                    using (var fsRead = new MemoryStream())
                    {
                        while (true)
                        {
                            using (var ms = new MemoryStream())
                            {
                                // SetLength grows the stream's buffer to at least d bytes, so
                                // GetBuffer can safely be given to Read as a target for d bytes.
                                ms.SetLength(d);
                                // Read can return fewer than d bytes. Because the padded
                                // ciphertext is longer than d, a 10-byte input arrives over two
                                // passes: 10 bytes, then the remaining 6.
                                var lenght = outFs.Read(ms.GetBuffer(), lenghtRead, d);
                                // A zero return means the source is exhausted and the final padded
                                // block has already been emitted.
                                if (lenght == 0)
                                {
                                    ms.Dispose();
                                    break;
                                }
                                // ToArray copies all d scratch bytes, but only the first lenght
                                // are appended, so stale bytes from a short pass never reach the
                                // output.
                                fsRead.Write(ms.ToArray(), lenghtRead, lenght);
                                ms.Dispose();
                            }
                        }
                        // The whole ciphertext is held in memory before it is returned.
                        result = fsRead.ToArray();
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return result;
        }

        /// <summary>
        /// Crypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="key">Key</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileCrypt(byte[] inputFile, string key, string outputFile)
        {
            // Becomes true only after the copy loop finishes. A failure throws instead of leaving
            // this false for the caller.
            bool result = false;

            try
            {
                var cipher = new RijndaelManaged();
                byte[] saltBytes = Encoding.ASCII.GetBytes(key.Length.ToString());

                var pdb = new PasswordDeriveBytes(key, saltBytes);
                var transform = cipher.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16));

                // Uses the same key, salt and chunked copy as the in-memory overload, but the
                // ciphertext goes straight to outputFile.
                using (var inputMemory = new MemoryStream(inputFile))
                using (var outFs = new CryptoStream(inputMemory, transform, CryptoStreamMode.Read))
                {
                    int d = (inputFile.Length > C_CHUNK ? C_CHUNK : inputFile.Length);
                    int lenghtRead = 0;

                    // FileMode.Create truncates an existing file. FileShare.Read lets other
                    // processes open it for reading while it is being written.
                    using (FileStream fsRead = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        while (true)
                        {
                            using (var ms = new MemoryStream())
                            {
                                ms.SetLength(d);
                                var lenght = outFs.Read(ms.GetBuffer(), lenghtRead, d);
                                if (lenght == 0)
                                {
                                    ms.Dispose();
                                    break;
                                }
                                fsRead.Write(ms.ToArray(), lenghtRead, lenght);
                                ms.Dispose();
                            }
                        }
                        // Set inside the using block, so true means every pass was written. The
                        // file is closed when the block exits.
                        result = true;
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return result;
        }


        /// <summary>
        /// Crypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="key">Key</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileCrypt(string inputFile, string key, string outputFile)
        {
            bool result = false;

            try
            {
                var cipher = new RijndaelManaged();
                byte[] saltBytes = Encoding.ASCII.GetBytes(key.Length.ToString());

                var pdb = new PasswordDeriveBytes(key, saltBytes);
                var transform = cipher.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16));

                // Streams the plaintext from disk, so only one pass of at most C_CHUNK bytes is in
                // memory at a time, whatever the file size.
                using (FileStream fsInput = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var outFs = new CryptoStream(fsInput, transform, CryptoStreamMode.Read))
                {
                    // The cast to int runs only when the length is at most C_CHUNK, so files
                    // longer than the int range still get a valid 2 MiB pass size.
                    int d = (fsInput.Length > C_CHUNK ? C_CHUNK : (int)fsInput.Length);
                    int lenghtRead = 0;

                    using (FileStream fsRead = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        while (true)
                        {
                            using (var ms = new MemoryStream())
                            {
                                ms.SetLength(d);
                                var lenght = outFs.Read(ms.GetBuffer(), lenghtRead, d);
                                if (lenght == 0)
                                {
                                    ms.Dispose();
                                    break;
                                }
                                fsRead.Write(ms.ToArray(), lenghtRead, lenght);
                                ms.Dispose();
                            }
                        }
                        // Reached only after Read returned 0, meaning the padded final block has
                        // been written.
                        result = true;
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return result;
        }

        #endregion

        #region File DecryptToMemory

        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <returns>Decrypted data</returns>
        public byte[] FileDecryptHidden(byte[] inputFile)
            => FileDecrypt(inputFile, C_CRYPT);

        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileDecryptHidden(string inputFile, string outputFile)
            => FileDecrypt(inputFile, C_CRYPT, outputFile);

        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileDecryptHidden(byte[] inputFile, string outputFile)
            => FileDecrypt(inputFile, C_CRYPT, outputFile);

        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <returns>Decrypted data</returns>
        public byte[] FileDecryptHidden(string inputFile)
            => FileDecrypt(inputFile, C_CRYPT);


        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="key">Key</param>
        /// <returns>Decrypted data</returns>
        public byte[] FileDecrypt(string inputFile, string key)
        {
            // The cipher is created outside the try, but any failure in the steps below is still
            // passed to the caller.
            var cipher = new RijndaelManaged();
            byte[] data = null;

            try
            {
                // Must match the salt built during encryption. A different key string, even one of
                // the same length, gives a different key and IV, and decryption then normally
                // fails the padding check on the last block with a CryptographicException.
                byte[] saltBytes = Encoding.ASCII.GetBytes(key.Length.ToString());

                var pdb = new PasswordDeriveBytes(key, saltBytes);
                var transform = cipher.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));

                byte[] buff = null;

                using (FileStream fsCrypt = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (CryptoStream fsOut = new CryptoStream(fsCrypt, transform, CryptoStreamMode.Read))
                {
                    // Decrypted output is never longer than its ciphertext. A buffer sized from
                    // the encrypted file's length, capped at C_CHUNK, therefore suits every pass
                    // and is reused for each Read.
                    buff = new byte[fsCrypt.Length > C_CHUNK ? C_CHUNK : (int)fsCrypt.Length];
                    using (MemoryStream fsRead = new MemoryStream())
                    {
                        // The first read primes the loop, and a return of 0 ends it. The
                        // CryptoStream strips the PKCS7 padding from the final block before
                        // handing it back.
                        int read = fsOut.Read(buff, 0, buff.Length);
                        while (0 < read)
                        {
                            fsRead.Write(buff, 0, read);
                            read = fsOut.Read(buff, 0, buff.Length);
                        }
                        fsOut.Flush();
                        // For files above C_CHUNK, the returned plaintext is assembled in memory
                        // from several passes.
                        data = fsRead.ToArray();
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return data;
        }

        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="key">Key</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileDecrypt(byte[] inputFile, string key, string outputFile)
        {
            var cipher = new RijndaelManaged();
            bool result = false;

            try
            {
                // Derives the same salt, key and IV as the encrypt methods for the same key
                // string.
                byte[] saltBytes = Encoding.ASCII.GetBytes(key.Length.ToString());

                var pdb = new PasswordDeriveBytes(key, saltBytes);
                var transform = cipher.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));

                using (var inputMemory = new MemoryStream(inputFile))
                using (var outFs = new CryptoStream(inputMemory, transform, CryptoStreamMode.Read))
                {
                    // The pass size comes from the ciphertext length, which is at least as long as
                    // the plaintext it produces.
                    int d = (inputMemory.Length > C_CHUNK ? C_CHUNK : (int)inputMemory.Length);
                    int lenghtRead = 0;

                    // The output file is created before the first Read. If the ciphertext is
                    // truncated or the key is wrong, an exception is raised during reading, after
                    // outputFile already exists with whatever passes were written.
                    using (FileStream fsRead = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        while (true)
                        {
                            using (var ms = new MemoryStream())
                            {
                                ms.SetLength(d);
                                var lenght = outFs.Read(ms.GetBuffer(), lenghtRead, d);
                                if (lenght == 0)
                                {
                                    ms.Dispose();
                                    break;
                                }
                                fsRead.Write(ms.ToArray(), lenghtRead, lenght);
                                ms.Dispose();
                            }
                        }
                        // Set only after the loop ends normally, so a thrown padding or read error
                        // never yields true.
                        result = true;
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return result;
        }

        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="key">Key</param>
        /// <returns>Decrypted data</returns>
        public byte[] FileDecrypt(byte[] inputFile, string key)
        {
            var cipher = new RijndaelManaged();
            byte[] data = null;
            try
            {
                byte[] saltBytes = Encoding.ASCII.GetBytes(key.Length.ToString());

                var pdb = new PasswordDeriveBytes(key, saltBytes);
                // Uses the same derivation order as encryption: 32 key bytes, then 16 IV bytes.
                var transform = cipher.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));
                byte[] buff = null;

                using (var inputMemory = new MemoryStream(inputFile))
                using (var outFs = new CryptoStream(inputMemory, transform, CryptoStreamMode.Read))
                {
                    // The scratch buffer is sized from the ciphertext and capped at C_CHUNK, then
                    // reused for every pass.
                    buff = new byte[inputMemory.Length > C_CHUNK ? C_CHUNK : (int)inputMemory.Length];
                    using (MemoryStream fsRead = new MemoryStream())
                    {
                        int read = outFs.Read(buff, 0, buff.Length);
                        while (0 < read)
                        {
                            fsRead.Write(buff, 0, read);
                            read = outFs.Read(buff, 0, buff.Length);
                        }
                        outFs.Flush();
                        // The whole plaintext is held in memory; the padding has already been
                        // removed by the CryptoStream.
                        data = fsRead.ToArray();
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return data;
        }

        /// <summary>
        /// Decrypt file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="key">Key</param>
        /// <param name="outputFile">Output file result</param>
        /// <returns>True when the output file has been written</returns>
        public bool FileDecrypt(string inputFile, string key, string outputFile)
        {
            bool result = false;
            var cipher = new RijndaelManaged();
            // The salt is computed before the try, so a null key throws here directly rather than
            // through the catch below.
            byte[] saltBytes = Encoding.ASCII.GetBytes(key.Length.ToString());
            try
            {
                var pdb = new PasswordDeriveBytes(key, saltBytes);
                var transform = cipher.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16));
                int d;

                using (FileStream fsInput = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var outFs = new CryptoStream(fsInput, transform, CryptoStreamMode.Read))
                {
                    // The pass size is the encrypted file's length capped at C_CHUNK. The cast
                    // runs only when the value fits in an int.
                    d = (fsInput.Length > C_CHUNK ? C_CHUNK : (int)fsInput.Length);
                    int lenghtRead = 0;

                    using (FileStream fsRead = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        while (true)
                        {
                            using (var ms = new MemoryStream())
                            {
                                ms.SetLength(d);
                                var lenght = outFs.Read(ms.GetBuffer(), lenghtRead, d);
                                if (lenght == 0)
                                {
                                    ms.Dispose();
                                    break;
                                }
                                fsRead.Write(ms.ToArray(), lenghtRead, lenght);
                                ms.Dispose();
                            }
                        }
                        // Reached only once the decrypted stream returned 0 from Read, so
                        // outputFile holds the complete plaintext.
                        result = true;
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return result;
        }

        #endregion

        #region Xor


        /// <summary>
        /// Xor file
        /// </summary>
        /// <param name="inputFile">File di input</param>
        /// <param name="outputFile">File di output</param>
        public bool FileXorHidden(string inputFile, string outputFile)
        {
            // Stays false only until the write succeeds. Failures are rethrown rather than
            // returned as false.
            bool bRet = false;

            try
            {
                // File.ReadAllBytes loads the entire file, so unlike the Rijndael file overloads
                // this path is not chunked.
                byte[] b = File.ReadAllBytes(inputFile);
                byte[] bXor = exclusiveOR(b);

                // Despite its name, this stream is the output file. FileMode.Create replaces any
                // existing file at that path.
                using (var inputMemory = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    inputMemory.Write(bXor, 0, bXor.Length);
                    bRet = true;
                }
            }
            catch (Exception exp)
            {
                bRet = false;
                throw exp;
            }

            return bRet;
        }

        /// <summary>
        /// Xor file
        /// </summary>
        /// <param name="inFile">File di input</param>
        public byte[] FileXorHidden(byte[] inFile)
        {
            byte[] ret = null;

            try
            {
                // XOR with the same byte is its own inverse, so passing the result back through
                // any FileXorHidden overload restores the original data.
                ret = exclusiveOR(inFile);
            }
            catch (Exception exp)
            {
                ret = null;
                throw exp;
            }

            return ret;
        }

        /// <summary>
        /// Xor file
        /// </summary>
        /// <param name="inputFile">File di input</param>
        /// <param name="outputFile">File di output</param>
        public bool FileXorHidden(byte[] inputFile, string outputFile)
        {
            bool bRet = false;

            try
            {
                // The whole transformed array is built in memory before anything is written to
                // outputFile.
                byte[] bXor = exclusiveOR(inputFile);

                using (var inputMemory = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    inputMemory.Write(bXor, 0, bXor.Length);
                    bRet = true;
                }
            }
            catch (Exception exp)
            {
                bRet = false;
                throw exp;
            }

            return bRet;
        }

        /// <summary>
        /// Xor file
        /// </summary>
        /// <param name="inputFile">File di input</param>
        public byte[] FileXorHidden(string inputFile)
        {
            byte[] ret = null;

            try
            {
                // Reads the whole file and returns its transformed bytes without writing anything
                // to disk.
                ret = exclusiveOR(File.ReadAllBytes(inputFile));
            }
            catch (Exception exp)
            {
                ret = null;
                throw exp;
            }

            return ret;
        }


        /// <summary>
        /// Or esclusivo tra un mio "secret" e i valori di input
        /// </summary>
        /// <param name="arr1">Dati in inpu</param>
        private byte[] exclusiveOR(byte[] arr1)
        {
            // The result has the same length as the input, so an empty array gives an empty
            // result. A null array throws here, before the try.
            byte[] ret = new byte[arr1.Length];

            try
            {
                // One fixed byte is applied to every position. For example, 0x41 ^ 23 (0x17) gives
                // 0x56, and 0x56 ^ 0x17 gives 0x41 again.
                const byte c = 23;

                for (int i = 0; i < arr1.Length; i++)
                {
                    ret[i] = (byte)(arr1[i] ^ c);
                }
            }
            catch
            {
                // If the loop throws, the original input array itself, not a copy, is returned in
                // place of the partly filled result.
                return arr1;
            }

            // A new array is returned, so the caller's input array is left unchanged on success.
            return ret;
        }
        #endregion
    }
}
