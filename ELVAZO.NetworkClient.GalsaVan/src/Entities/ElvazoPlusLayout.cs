using System.Collections.Generic;

namespace ELVAZO.NetworkClient.GalsaVan.Entities
{
	/// <summary>
	/// Eine Sektion im Layout
	/// </summary>
	internal class ElvazoPlusLayoutSection
	{
		public string Name { get; set; }
		public char RecordType { get; set; }

		/// <summary>
		/// Die Felder
		/// </summary>
		public List<ElvazoPlusLayoutField> Fields { get; set; }

		/// <summary>
		/// initialisiert eine neue Instanz der <see cref="ElvazoPlusLayoutSection"/> Klasse
		/// </summary>
		public ElvazoPlusLayoutSection()
		{
			// Starts empty so ToString can read Fields.Count; setting Fields to null would make
			// ToString throw.
			this.Fields = new List<ElvazoPlusLayoutField>();
		}

		public override string ToString()
		{
			// An unset RecordType (char.MinValue) drops the suffix, e.g. Name "Kopf", type 'K', 3
			// fields gives "Kopf_K, 3 Felder"; with no type it gives "Kopf, 3 Felder".
			return string.Format("{0}{1}, {2} Felder", this.Name, this.RecordType == char.MinValue ? "" : "_" + this.RecordType, this.Fields.Count);
		}
	}

	/// <summary>
	/// Ein Feld im Layout
	/// </summary>
	internal class ElvazoPlusLayoutField
	{
		/// <summary>
		/// Der Name des Feldes
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Die Position im Satz
		/// </summary>
		public int Position { get; set; }

		/// <summary>
		/// Die Länge des Feldes
		/// </summary>
		public int Length { get; set; }

		public override string ToString()
		{
			return string.Format("{0}, Position {1}, Länge {2}", this.Name, this.Position, this.Length);
		}
	}
}
