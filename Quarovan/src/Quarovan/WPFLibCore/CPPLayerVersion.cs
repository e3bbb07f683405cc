/*
 * Exposes two version strings through read-only getters over private fields.
 */
namespace Quarovan.WPFLibCore
{
    #region CPPLayerVersion
    public class CPPLayerVersion
    {
        public string MFCommonVer
        {
            get { return _mfcommonver; }
        }

        public string WPFLibVer
        {
            get { return _wpflibver; }
        }

        private string _mfcommonver;
        private string _wpflibver;
    }
    #endregion
}
