/*
 * Holds the parts of a check code (its text, random bytes, a number and a key) as plain get/set
 * properties with no validation or logic.
 */
namespace Talvifen.SoftToken
{
    public class CheckCode
    {
        private string checkCodeString;
        private byte[] randomData;
        private int checkNumber;
        private byte[] key;

        public string CheckCodeString
        {
            get { return checkCodeString; }
            set { checkCodeString = value; }
        }

        /// <summary>
        /// The byte-array properties store and return the caller's array itself, so later changes
        /// to that array are seen through the property.
        /// </summary>
        public byte[] RandomData
        {
            get { return randomData; }
            set { randomData = value; }
        }

        public int CheckNumber
        {
            get { return checkNumber; }
            set { checkNumber = value; }
        }

        public byte[] Key
        {
            get { return key; }
            set { key = value; }
        }
    }   
}
