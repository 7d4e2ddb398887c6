namespace XMLSTag {
	using XMLSCore;
	using WELVINIA;

	// Static functions for the Empty tag
	internal class XMLSTagEmpty {

		/// <summary>
		/// Sets the node's return value to an empty string
		/// </summary>
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node) {
			node.SetReturnValue(shell, "");
			return XMLSReturn.OK;
		}

		/// <summary>
		/// Returns the method code for the given method name
		/// </summary>
		public static int[] GetMethodCode(string name) {
			switch (name) {
				case "IsEmpty": return new int[] { 0, 270 };
			}
			return null;
		}

		/// <summary>
		/// Return the parameter signature for each method
		/// </summary>
		public static string[] GetParameters(int methodCode) {
			return null;
		}
	}
}
