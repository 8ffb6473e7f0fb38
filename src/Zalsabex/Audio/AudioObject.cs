/*
 * Base for audio objects; it keeps the environment passed at construction.
 */
namespace Zalsabex.Audio {
    public abstract class AudioObject
    {
        readonly AudioEnv _env;
        
        public AudioEnv Env {  get { return _env; } }
        
        public AudioObject(AudioEnv env)
        {
            _env = env;
        }
    }
}
