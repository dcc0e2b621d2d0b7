/*
 * Plain parameter holder with three block numbers and a code string. The setters store values as
 * given. Nothing checks the range or order of StartBlock and EndBlock, or relates Block to them.
 * Unset block numbers are 0 and Code is null.
 */
namespace PrireTiaAPI
{
    public class OdoslanieZabudnutehoDokladuParams
    {
        private long block;
        private long startBlock;
        private long endBlock;
        private string code;

        public long Block
        {
            get
            {
                return this.block;
            }
            set
            {
                this.block = value;
            }
        }

        public long StartBlock
        {
            get
            {
                return this.startBlock;
            }
            set
            {
                this.startBlock = value;
            }
        }

        public long EndBlock
        {
            get
            {
                return this.endBlock;
            }
            set
            {
                this.endBlock = value;
            }
        }

        public string Code
        {
            get
            {
                return this.code;
            }
            set
            {
                this.code = value;
            }
        }
    }
}
