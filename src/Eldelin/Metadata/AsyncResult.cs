namespace Eldelin.Metadata {
  /// <summary>
  /// AsyncResult carries the value produced by async work.
  /// 
  /// It's generic over an arbitrary type.
  /// The client just gets a value in the return value slot of an AsyncMethod.
  /// the active ingredient here is that the AsyncResult can propagate exceptions.
  /// 
  /// The value can be set only once.
  /// 
  /// </summary>
  
  
  using System;
  
  
  
  public class AsyncResult<T> {
    
    IAsyncState _state;
    T _value;
    
    // this is to allow null values.
    bool _didsetvalue = false;
    
    // cache the first exception we find. subsequent access is just
    // rethrown without hitting the state member again.
    Exception _localerror = null;
    
    public T Value { 
      get {
        // A cached error is rethrown on every later read, so the state is asked only once per
        // failure.
        if (_localerror != null) { throw _localerror; }
        var xxe = _state.CheckErrorNoThrow();
        // The worker's exception is kept as the inner exception, and the error check comes before
        // the value is returned.
        if (xxe != null) { _localerror = new AsyncException("in async worker", xxe); throw _localerror; }
        return _value;
      }
      set {
        // The flag, not a null test, guards the single set, so a null value still counts as set.
        if (_didsetvalue) {
          throw new InvalidOperationException("asyncresult value was already set");
        }
        _value = value;
        _didsetvalue = true;
      }
    }
    
    public AsyncResult(IAsyncState state) {
      _state = state;
    }
  }
}
