namespace PET_Viewer
	{
////<summary>
/// intPoint holds a point of integer coordinates; AxialProjectionForm passes its fields by reference.
///</summary>

	public class intPoint
		{
		/// <summary>
		/// These are fields rather than properties, since only fields and variables can be passed
		/// by ref.
		/// </summary>
		public int X;
		public int Y;
		}
	}
