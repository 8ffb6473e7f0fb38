namespace Eldelin.Concurrency
{
    public abstract class IdObject
    {
        public object MemberwiseClone()
        {
            // A clone is a separate object, so its id is reset to 0 and a new one is assigned
            // lazily on first ObjectId.Get.
            object o = base.MemberwiseClone();
            ((IdObject)o)._oid = 0;
            return o;
        }

        internal long _oid = 0; // object id, this used for debugging
    }
}
