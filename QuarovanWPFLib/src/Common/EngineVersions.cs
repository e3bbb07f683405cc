/*
 * Captures the version strings of the four engine libraries at construction and exposes them as
 * read-only properties and as a newline-separated report from ToString.
 */
using System.Reflection;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// WPFLib CS のバージョンを定義するためのクラス
    /// </summary>
    public class EngineVersions
    {
        private string _mfcommonver;
        private string _wpflibbasicver;
        private string _wpflibver;
        private string _wpflibcsver;

        public EngineVersions()
        {
            // Values are read only here, so an existing instance keeps the versions seen when it
            // was built.
            CPPLayerVersion version = new CPPLayerVersion();

            _mfcommonver = version.MFCommonVer;
            _wpflibver = version.WPFLibVer;
            _wpflibbasicver = BasicVersionHelper.WPFLibBasicVersion;
            // The executing assembly is the one holding this class, so this is this library's own
            // version.
            _wpflibcsver = BasicVersionHelper.GetVersion( Assembly.GetExecutingAssembly() );
        }

        public override string ToString()
        {
            return "MFCommon.DLL Ver." + _mfcommonver +
                "\nWPFLibBasic.DLL Ver." + _wpflibbasicver +
                "\nWPFLib.DLL Ver." + _wpflibver +
                "\nWPFLibCS.DLL Ver." + _wpflibcsver;
        }

        public string MFCommonVer { get { return _mfcommonver; } }
        public string WPFLibBasicVer { get { return _wpflibbasicver; } }
        public string WPFLibVer { get { return _wpflibver; } }
        public string WPFLibCSVer { get { return _wpflibcsver; } }
    }
}
