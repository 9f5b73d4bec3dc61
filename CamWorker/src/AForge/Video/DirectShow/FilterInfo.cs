using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DSInterface;
using Win32 = AForge.Video.DirectShow.Internals.Win32;

namespace AForge.Video.DirectShow
{
	/// <summary>
	/// Filter's information
	/// </summary>
	public class FilterInfo : IComparable
	{
		/// <summary>
		/// Friendly name of the filter
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// Moniker string of the filter 
		/// </summary>
		public readonly string MonikerString;

		/// <summary>
		/// Create new instance of the <see cref="FilterInfo"/>.
		/// </summary>
		/// 
		/// <param name="monikerString">Moniker string</param>
		/// 
		public FilterInfo( string monikerString )
		{
			MonikerString	= monikerString;
			// Name is an empty string when the friendly name cannot be read.
			Name			= GetName( monikerString );
		}

		/// <summary>
		/// Create new instance of the <see cref="FilterInfo"/>.
		/// </summary>
		/// 
		/// <param name="moniker">Moniker to create info from</param>
		/// 
		public FilterInfo( IMoniker moniker )
		{
			MonikerString	= GetMonikerString( moniker );
			Name			= GetName( moniker );
		}

		/// <summary>
		/// Orders filters by friendly name, and a null argument sorts before this one. A value that
		/// is not a FilterInfo throws InvalidCastException.
		/// </summary>
		public int CompareTo( object value )
		{
			FilterInfo f = (FilterInfo) value;

			if ( f == null )
				return 1;

			return Name.CompareTo( f.Name );
		}

		/// <summary>
		/// Create DirectShow filter from this moniker
		/// </summary>
		/// 
		/// <param name="filterMoniker">Moniker of the filter to create</param>
		/// 
		/// <remarks>The method creates DirectShow's filter corresponding to the
		/// moniker passed as argument.</remarks>
		/// 
		public static object CreateFilter( string filterMoniker )
		{
			// Returns null when no bind context can be made or the moniker string does not parse.
			// A failing bind throws instead, which AudioSource's constructor catches.
			object		filter	= null;
			IBindCtx	bindCtx	= null;
			IMoniker	inMoniker = null;
			Int32		n = 0;

			// get bind context of running object table
			if ( Win32.CreateBindCtx( 0, out bindCtx ) == 0 )
			{
				if ( Win32.MkParseDisplayName( bindCtx, filterMoniker, ref n, out inMoniker ) == 0 )
				{
					Guid filterID = typeof( IBaseFilter ).GUID;
					// The moniker is released once bound; the filter object goes to the caller.
					inMoniker.BindToObject( null, null, ref filterID, out filter );
					Marshal.ReleaseComObject( inMoniker );
				}
				Marshal.ReleaseComObject( bindCtx );
			}

			return filter;
		}

		// Get moniker's string
		private string GetMonikerString( IMoniker moniker )
		{
			string str;
			moniker.GetDisplayName( null, null, out str );
			return str;
		}

		// Get friendly name of the filter from its moniker
		private string GetName( IMoniker moniker )
		{
			object		bagObj = null;
			IPropertyBag	bag = null;

			try
			{
				Guid bagId = typeof( IPropertyBag ).GUID;
				moniker.BindToStorage( null, null, ref bagId, out bagObj );
				bag = (IPropertyBag) bagObj;

				object val = "";

				// A result other than S_OK, a missing name or an empty name all end in the catch,
				// so the method returns an empty string.
				int hr = bag.Read( "FriendlyName", ref val, IntPtr.Zero );

				if ( hr != 0 )
					Marshal.ThrowExceptionForHR( hr );

				string ret = (string) val;

				if ( ( ret == null ) || ( ret.Length < 1 ) )
					throw new ApplicationException( );

				return ret;
			}
			catch ( Exception )
			{
				return "";
			}
			finally
			{
				bag = null;
				// bag is the same object as bagObj, so releasing bagObj alone is enough.
				if ( bagObj != null )
				{
					Marshal.ReleaseComObject( bagObj );	
					bagObj = null;
				}
			}
		}

		// Get friendly name of the filter by its moniker string
		private string GetName( string monikerString )
		{
			// Returns an empty string when the moniker string does not parse.
			IBindCtx	bindCtx	= null;
			IMoniker	inMoniker = null;
			string		name	= "";
			Int32		n = 0;

			// get bind context of running object table
			if ( Win32.CreateBindCtx( 0, out bindCtx ) == 0 )
			{
				if ( Win32.MkParseDisplayName( bindCtx, monikerString, ref n, out inMoniker ) == 0 )
				{
					name = GetName( inMoniker );
					Marshal.ReleaseComObject( inMoniker );
					inMoniker = null;
				}
				Marshal.ReleaseComObject( bindCtx );
				bindCtx	= null;
			}

			return name;
		}
	}
}
