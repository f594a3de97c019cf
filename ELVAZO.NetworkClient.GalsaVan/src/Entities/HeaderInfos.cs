namespace ELVAZO.NetworkClient.GalsaVan.Entities
{
	/// <summary>
	/// Header Informationen für eine Datei
	/// </summary>
	internal class HeaderInfos
	{
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the pos.
		/// </summary>
		/// <value>
		/// The pos.
		/// </value>
		public int Pos { get; set; }
	}
}
