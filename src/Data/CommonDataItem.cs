/*
 * Base data item holding an ID and a Name, both empty by default.
 */
namespace Data
{
	public class CommonDataItem
	{
		public string ID;
		public string Name;

		public CommonDataItem ()
		{
			ID = string.Empty;
			Name = string.Empty;
		}

		public CommonDataItem (string id, string name)
		{
			ID = id;
			Name = name;
		}

        /// <summary>
        /// Returns -1 when ID is not an integer, which cannot be told apart from an ID that really
        /// is "-1".
        /// </summary>
        public int ID_INT
        {
            get
            {
                int outInt = 0;
                if ( int.TryParse(ID, out outInt) )
                    return outInt;
                return -1;
            }
        }
	}
}
