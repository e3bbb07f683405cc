/*
 * Keeps IntPtr values under string keys with a reference count per key. Add stores a value at
 * count 1, GetRefObject returns it and raises the count, and Release lowers the count and deletes
 * the entry at zero; IntPtr.Zero signals a missing key or a non-IntPtr value.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Quarovan.WPFLib.Common
{
	public class IntPtrHashHandler
	{
		public IntPtrHashHandler()
		{
			_myhash = new Hashtable();
		}

		/// <summary>
		/// An existing key is neither replaced nor counted up; true then only means the stored
		/// pointer equals val.
		/// </summary>
		public Boolean Add( String key, IntPtr val )
		{
			HashTip t = _myhash[key] as HashTip;
			if( t != null )
			{
				if( !( t.Value is IntPtr ) )
				{
					return false;
				}
				IntPtr p = ( IntPtr )t.Value;
				return val == p;

			}
			
			t = new HashTip( val );
			_myhash.Add( key, t );
			return true;
		}
		public IntPtr GetRefObject(String key)
		{
			HashTip tip = _myhash[key] as HashTip;
			if( tip == null )
			{
				return IntPtr.Zero;
			}

			if( !( tip.Value is IntPtr ) )
			{
				return IntPtr.Zero;
			}

			tip.AddRef();
			return ( IntPtr )tip.Value;
		}
		/// <summary>
		/// Returns the pointer only when this call removes the entry; otherwise returns
		/// IntPtr.Zero.
		/// </summary>
		public IntPtr Release(String key)
		{
			HashTip tip = _myhash[key] as HashTip;
			if( tip == null )
			{
				return IntPtr.Zero;
			}

			int refcount = tip.Release();
			if( refcount > 0 )
			{
				return IntPtr.Zero;
			}

			return Delete( key );
		}
		public IntPtr Delete( String key )
		{
			HashTip tip = _myhash[key] as HashTip;
			if( tip == null )
			{
				return IntPtr.Zero;
			}

			_myhash.Remove( key );
			if( !( tip.Value is IntPtr ) )
			{
				return IntPtr.Zero;
			}

			return ( IntPtr )tip.Value;
		}

		private Hashtable _myhash;
	}
}
