using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	/// <summary>
	/// The GUID and DispIds must match the Windows Script Host shortcut type exactly; a mismatch
	/// breaks COM binding at runtime.
	/// </summary>
	[DefaultMember("FullName"), TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	[ComImport]
	public interface IWshShortcut
	{
		/// <summary>
		/// DispId 0 makes FullName the default member, matching DefaultMember on the interface.
		/// </summary>
		[DispId(0)]
		string FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1003)]
		string IconLocation
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1003)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1003)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}

		[DispId(1005)]
		string TargetPath
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1005)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1005)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}

		[DispId(1007)]
		string WorkingDirectory
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1007)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1007)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}

		/// <summary>
		/// Property setters only change the object in memory; nothing reaches the shortcut file
		/// until Save is called.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2001)]
		void Save();
	}
}
