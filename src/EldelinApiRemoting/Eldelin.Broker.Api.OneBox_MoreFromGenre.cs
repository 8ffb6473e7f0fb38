/*
 * Presents a remote list of OneBox_MoreFromGenre objects, known by its remoting context and object
 * id, as a read-only IList and IDataSource. Populate decodes a length-prefixed run of objects from
 * a byte buffer into a new list and swaps it in whole. After the first fill, each swap is preceded
 * by WriteBarrier and followed by the Changed event. Reads go through Read on the SharedObject
 * base, and every mutating member throws NotSupportedException.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class
Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_MoreFromGenre___Proxy
:
Eldelin.Concurrency.SharedObject
<
Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_MoreFromGenre___Proxy,
Zalsabex.Broker.RemotingThread
>
,
Zalsabex.Broker.Remoting.IReferenceTypeProxy,
Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_MoreFromGenre>,
System.Collections.Generic.IList<Zalsabex.Broker.Api.OneBox_MoreFromGenre>,
System.Collections.Generic.ICollection<Zalsabex.Broker.Api.OneBox_MoreFromGenre>,
System.Collections.Generic.IEnumerable
<
Zalsabex.Broker.Api.OneBox_MoreFromGenre
>,
System.Collections.IEnumerable,
System.IDataSource
{
private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
private readonly long _oid;
private List<Zalsabex.Broker.Api.OneBox_MoreFromGenre> _backing
=
new List<Zalsabex.Broker.Api.OneBox_MoreFromGenre>();

internal
Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_MoreFromGenre___Proxy(
Zalsabex.Broker.Remoting.IRemotingContext cx, long oid )
{
_cx=cx;
_oid=oid;
}

protected override
Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_MoreFromGenre___Proxy
Copy( )
{
// MemberwiseClone gives the clone the same readonly context and object id as this proxy.
Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_MoreFromGenre___Proxy
that =
(
Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OneBox_MoreFromGenre___Proxy
)
MemberwiseClone();
_backing
=
new List<Zalsabex.Broker.Api.OneBox_MoreFromGenre>
(
_backing
);
return that;
}

Zalsabex.Broker.Remoting.IRemotingContext
Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
{
get { return _cx; }
}

long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
{
get { return _oid; }
}

internal void
Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos )
{

// The buffer holds an integer count and then that many objects. For a count of 3, GetObject runs
// three times, each call moving pos past one object.
int len= RemotingUtils.ReadInteger( r, ref pos );
List<Zalsabex.Broker.Api.OneBox_MoreFromGenre> backing
=
new List<Zalsabex.Broker.Api.OneBox_MoreFromGenre>( len );

for( int i = 0 ; i < len ; i++ )
{
Zalsabex.Broker.Api.OneBox_MoreFromGenre d= (Zalsabex.Broker.Api.OneBox_MoreFromGenre)_cx.GetObject( r, ref pos );
backing.Add( d );
}

// The first fill assigns directly, with no barrier or event. Later fills call WriteBarrier(false)
// before the swap and then raise Changed with this proxy as the source.
if( initial )
_backing= backing;
else
{
WriteBarrier(false);
_backing=backing;
FireEvent<System.DataSourceChangedDelegate>(ChangedEvent,(System.DataSourceChangedDelegate h)=>h((System.IDataSource)this));
} }

void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
int eid, byte[] r, ref int pos )
{
// No event ids are handled, so any id throws.
throw new MissingEventException(
"unknown event id: " + eid );
}

event System.DataSourceChangedDelegate System.IDataSource.Changed { add{AddHandler(ChangedEvent,value);}remove{RemoveHandler(ChangedEvent,value);}}

public bool IsLoading{get{return false;}}

public void
Insert( int index, Zalsabex.Broker.Api.OneBox_MoreFromGenre item )
{
throw new System.NotSupportedException();
}

public void
RemoveAt( int index )
{
throw new System.NotSupportedException();
}

public void
Add( Zalsabex.Broker.Api.OneBox_MoreFromGenre item )
{
// The list changes only through Populate, so mutators throw, which matches IsReadOnly returning
// true.
throw new System.NotSupportedException();
}

public void
Clear( )
{
throw new System.NotSupportedException();
}

public bool
Remove( Zalsabex.Broker.Api.OneBox_MoreFromGenre item )
{
throw new System.NotSupportedException();
}

public void
CopyTo( Zalsabex.Broker.Api.OneBox_MoreFromGenre[] array, int arrayIndex )
{
Read(h=>h._backing).CopyTo(array,arrayIndex);
}

public int
Count
{
get
{
return Read(h=>h._backing.Count);
}
}

public bool
IsReadOnly
{
get
{
return true;
}
}

public int
IndexOf( Zalsabex.Broker.Api.OneBox_MoreFromGenre item )
{
return Read(h=>h._backing.IndexOf(item));
}

public Zalsabex.Broker.Api.OneBox_MoreFromGenre
this[ int index ]
{
get
{
return Read(h=>h._backing[index]);
}
set
{
throw new System.NotSupportedException();
}
}

public bool
Contains( Zalsabex.Broker.Api.OneBox_MoreFromGenre item )
{
return Read(h=>h._backing.Contains(item));
}

public
System.Collections.Generic.IEnumerator
<Zalsabex.Broker.Api.OneBox_MoreFromGenre>
GetEnumerator( )
{
// Populate replaces the list instead of editing it, so this enumerator keeps walking the list that
// was current when it was taken.
return Read(h=>h._backing).GetEnumerator();
}

System.Collections.IEnumerator
System.Collections.IEnumerable.GetEnumerator( )
{
return Read(h=>h._backing).GetEnumerator();
}

object
System.IDataSource.this[int index]
{
get
{
return Read(h=>h._backing)[index];
}
}

/// <summary>
/// One static event key is shared by all instances and passed to AddHandler, RemoveHandler and
/// FireEvent.
/// </summary>
private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent= new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
public int property_count{
get{
return Count;
} 
}
public object subscript_get(int idx){
// The indexer lets List throw on a bad index, but this returns null when the index is below zero
// or at or past Count. With three items, idx 3 or -1 gives null.
return Read((self)=>(idx<0||idx>=self._backing.Count)?(null):self._backing[idx]);
} }
