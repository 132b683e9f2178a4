namespace LanteMex
{
	// Utility class to store key-value of an app licence type
	public  class AppLicenceType
    {
		public string _Licence;
		public int _Xrimagingpro;
		public int _Assetmanagment;
		public string _Examverse;
		/// <summary>
		/// Stores arguments unchanged; null strings and any int values are kept without checks.
		/// </summary>
		public AppLicenceType(string licence, int xrimagingpro, int assetmanagment, string examverse)
        {
			this._Licence = licence;
			this._Xrimagingpro = xrimagingpro;
			this._Assetmanagment = assetmanagment;
			this._Examverse = examverse;
        }

    }
}
