/*
 * Keeps file blocks encrypted in memory and passes block buffers between threads. BlockEncrypter
 * XORs each buffer with an AES pad built from a random key, a file number from NewFile and a block
 * index, so Decrypt undoes Encrypt only with the same file and block. BlockFuture holds a buffer
 * given at construction or supplied later by Set.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

namespace Zalsabex.Media.FTMSIB {
    public class BlockEncrypter {
        byte[] _key;
        long _files;
        public BlockEncrypter(uint blockSize) {
            // The key is random per instance, so blocks decrypt only through the same
            // BlockEncrypter.
            RandomNumberGenerator.Fill(_key = new byte[32]);
        }
        
        // each file cache takes its own number, so its blocks never share a pad with another's
        public ulong NewFile() {
            return (ulong)Interlocked.Increment(ref _files);
        }
        
        public byte[] Encrypt(byte[] buf, ulong file, uint block) {
            var pad = _Pad(file, block, buf.Length);
            var encrypted = new byte[buf.Length];
            for(var i = 0; i < buf.Length; i ++) {
               encrypted[i] = (byte)(buf[i] ^ pad[i]);
            }
            
            return encrypted;
        }
        
        /// <summary>
        /// Changes the caller's array in place instead of returning a copy.
        /// </summary>
        public void Decrypt(ref byte[] buf, ulong file, uint block) {
            var pad = _Pad(file, block, buf.Length);
            for(var i = 0; i < buf.Length; i ++) {
               buf[i] ^= pad[i];
            }
        }
        
        // AES-CTR keystream: each 16-byte counter holds the file, the block and the offset in it
        byte[] _Pad(ulong file, uint block, int length) {
            // Rounds up to whole 16-byte AES blocks, e.g. 20 bytes give 32; Encrypt and Decrypt
            // ignore pad bytes past the buffer length.
            var counter = new byte[(length + 15) / 16 * 16];
            for(var j = 0; j < counter.Length; j += 16) {
                BitConverter.TryWriteBytes(counter.AsSpan(j), file);
                BitConverter.TryWriteBytes(counter.AsSpan(j + 8), block);
                // j is the byte offset 0, 16, 32…, so every counter within one block differs.
                BitConverter.TryWriteBytes(counter.AsSpan(j + 12), j);
            }
            using(var aes = Aes.Create()) {
                aes.Key = _key;
                return aes.EncryptEcb(counter, PaddingMode.None);
            }
        }
    }
    
    public class BlockFuture {
        byte[]      _buf;
        ManualResetEvent _ev;
        Object      _sync = new Object();
        
        public BlockFuture(byte[] buf) {
            _buf = buf;
        }
        
        /// <summary>
        /// Pending until Set; TryGet returns false before then.
        /// </summary>
        public BlockFuture() {
            _ev = new ManualResetEvent(false);
        }
        
        public void Set(byte[] buf) {
            lock(_sync) { 
                _buf = buf;
                if(_ev != null) {
                    _ev.Set();
                }
            }
        }

        public bool TryGet(out byte[] buf) {
            lock(_sync) {
                var get = _ev == null || _ev.WaitOne(0);
                buf     = get ? _buf : null;
                return  get;
            }
        }

        public bool Wait(int timeoutMs = -1) {
            if(_ev == null) {
                return true;
            }
            // Any negative timeout waits indefinitely.
            return _ev.WaitOne(timeoutMs < 0 ? -1: timeoutMs);
        }
    }

}
