/*
 * AddFileDelegate receives an AddFileArg callback that takes a file name.
 */
namespace VpxClientCommon.Util
{
    public delegate void AddFileArg(string fileName);
    public delegate void AddFileDelegate(AddFileArg e);
}
