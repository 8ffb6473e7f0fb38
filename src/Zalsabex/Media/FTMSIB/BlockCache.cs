/*
 * Keeps block data in memory XOR-masked with a random pad, and lets one thread wait for a block
 * that another thread supplies later. BlockEncrypter's Encrypt returns a masked copy, while
 * Decrypt unmasks a buffer in place. A BlockFuture is either built already filled, or built empty
 * with an event that Set releases.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

namespace Zalsabex.Media.FTMSIB {
    public class BlockEncrypter {
        byte[] _pad;
        public BlockEncrypter(uint blockSize) {
            RandomNumberGenerator.Fill(_pad = new byte[blockSize]);
        }
        
        /// <summary>
        /// Each byte pairs with the pad byte at the same index, so buffers must be no longer than
        /// the constructor's block size; masking twice with the same pad restores the data.
        /// </summary>
        public byte[] Encrypt(byte[] buf) {
            var encrypted = new byte[buf.Length];
            for(var i = 0; i < buf.Length; i ++) {
               encrypted[i] = (byte)(buf[i] ^ _pad[i]);
            }
            
            return encrypted;
        }
        
        public void Decrypt(ref byte[] buf) {
            for(var i = 0; i < buf.Length; i ++) {
               buf[i] ^= _pad[i];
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
                // A future built with data has no event, so it always reports ready.
                var get = _ev == null || _ev.WaitOne(0);
                buf     = get ? _buf : null;
                return  get;
            }
        }

        public bool Wait(int timeoutMs = -1) {
            if(_ev == null) {
                return true;
            }
            return _ev.WaitOne(timeoutMs < 0 ? -1: timeoutMs);
        }
    }

}
