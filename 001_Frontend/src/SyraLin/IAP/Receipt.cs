/*
 * Internal record holding a receipt's type, data and signature strings.
 */
using System;

namespace SyraLin.IAP
{
    internal struct Receipt
    {
        public string Type;
        public string Data;
        public string Signature;
    }
}
