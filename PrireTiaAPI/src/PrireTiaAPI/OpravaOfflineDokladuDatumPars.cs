/*
 * Plain parameter holder naming a block by its long BlockId, together with a DatumVytvorenia value
 * and an Odoslat flag. No setter validates; the defaults are DateTime.MinValue, 0 and false.
 */
namespace PrireTiaAPI
{
    using System;

    public class OpravaOfflineDokladuDatumPars
    {
        private DateTime datumVytvorenia;
        private long blockId;
        private bool odoslat;

        public DateTime DatumVytvorenia
        {
            get
            {
                return this.datumVytvorenia;
            }
            set
            {
                this.datumVytvorenia = value;
            }
        }

        public long BlockId
        {
            get
            {
                return this.blockId;
            }
            set
            {
                this.blockId = value;
            }
        }

        public bool Odoslat
        {
            get
            {
                return this.odoslat;
            }
            set
            {
                this.odoslat = value;
            }
        }
    }
}
