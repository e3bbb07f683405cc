/*
 * Pairs a canvas view model with a transition view model under a key that is generated on first
 * read and kept afterwards.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class TransitionData
    {
        private String _hashkey;
        public IBasicViewModel Canvas { get; set; }
        public IBasicViewModel Transition { get; set; }
        public String HashKey
        {
            get
            {
                if (_hashkey == null)
                {
                    _hashkey = Common.HashKeyGenerator.HashKey();
                }
                return _hashkey;
            }
        }
    }
}
