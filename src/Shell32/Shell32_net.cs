/*
 * Declares COM interop views of three Windows Shell automation interfaces. TypeIdentifier with
 * each Guid lets the runtime treat these local declarations as equivalent to the Shell's own
 * types. The intended path is Folder.ParseName to get a FolderItem, then IsLink to test for a
 * shortcut, then GetLink, cast to ShellLinkObject, whose Path gives the target.
 */
namespace Shell32
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// DefaultMember makes Title the member used when the folder object is read without naming one.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), DefaultMember("Title")]
    public interface Folder
    {
        [DispId(0)]
        string Title { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem ParseName([In, MarshalAs(UnmanagedType.BStr)] string bName);
    }

    [ComImport, TypeIdentifier, Guid("FAC32C80-CBE4-11CE-8350-444553540000"), DefaultMember("Name")]
    public interface FolderItem
    {
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// GetLink is marshalled as a plain IDispatch object, so callers must cast it to
        /// ShellLinkObject to read the target path.
        /// </summary>
        [DispId(0x60020005)]
        object GetLink { [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// Checking IsLink first keeps GetLink from being called on items that are not shortcuts.
        /// </summary>
        [DispId(0x60020007)]
        bool IsLink { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020007)] get; }
    }

    /// <summary>
    /// The link that FolderItem.GetLink returns; Path is the link's target.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("88A05C00-F000-11CE-8350-444553540000")]
    public interface ShellLinkObject
    {
        [DispId(0x60020000)]
        string Path { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
