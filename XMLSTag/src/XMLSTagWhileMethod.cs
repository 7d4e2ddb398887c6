/*
 * Loops run the node's body through shell.Script.Parse for as long as a comparison between
 * attributes 0 and 1 holds. Both attributes are read again at the start of every pass, so changes
 * made by the body affect the next test. A body result of XMLS_ON_BREAK ends the loop with
 * XMLS_OK, and any other result that is not XMLS_OK is returned at once. The comparison rules are
 * the same as those of the matching methods in XMLSTagTestMethod.
 */
using System;
using WELVINIA;
using XMLSCore;


namespace XMLSTag {
	class XMLSTagWhileMethod{
		/// <summary>
		/// Repeats while the operands are equal under the null, Double and string rules. A body
		/// that never changes them and never breaks keeps looping.
		/// </summary>
		public static XMLSReturn Equal(XMLSShell shell , XMLSNode node){
			XMLSReturn Result = XMLSReturn.XMLS_OK;
			while(true){
				//把變數讀進來
				object Value;
				if( !node.TryGetAttribute(shell , 0 , out Value) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object Compare;
				if( !node.TryGetAttribute(shell , 1 , out Compare) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				if( Value == null || Compare == null ){
					if(Value == Compare){
						// Parse runs the body once, and its return code decides below whether to
						// continue.
						Result = shell.Script.Parse(shell , node);
					}else{
						break;
					}
				}else if( Value is Double && Compare is Double ){

					if( Convert.ToDouble(Value) == Convert.ToDouble(Compare) ){
						Result = shell.Script.Parse(shell , node);
					}else{
						break;
					}

				}else if( Convert.ToString(Value) == Convert.ToString(Compare) ){

					Result = shell.Script.Parse(shell , node);

				}else{
					break;
				}
				
				// A break ends only this loop and is turned into XMLS_OK, while errors and other
				// codes pass straight to the caller.
				if(Result == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(Result != XMLSReturn.XMLS_OK){
					return Result;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Repeats while the operands differ, using the same rules; two nulls stop it at once.
		/// </summary>
		public static XMLSReturn NotEqual(XMLSShell shell , XMLSNode node){
			XMLSReturn Result;
			while(true){
				//把變數讀進來
				object Value;
				if( !node.TryGetAttribute(shell , 0 , out Value) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object Compare;
				if( !node.TryGetAttribute(shell , 1 , out Compare) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				if( Value == null || Compare == null ){
					if(Value != Compare){
						Result = shell.Script.Parse(shell , node);
					}else{
						break;
					}
				}else if( Value is Double && Compare is Double ){

					if( Convert.ToDouble(Value) != Convert.ToDouble(Compare) ){
						Result = shell.Script.Parse(shell , node);
					}else{
						break;
					}

				}else if( Convert.ToString(Value) != Convert.ToString(Compare) ){

					Result = shell.Script.Parse(shell , node);

				}else{
					break;
				}
				
				if(Result == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(Result != XMLSReturn.XMLS_OK){
					return Result;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Both operands are converted to double on every pass. For example, with attribute 0
		/// starting at 0, attribute 1 at 3 and a body that adds 1, the body runs three times.
		/// </summary>
		public static XMLSReturn Less(XMLSShell shell , XMLSNode node){
			XMLSReturn Result;
			while(true){
				//把變數讀進來
				object Value;
				if( !node.TryGetAttribute(shell , 0 , out Value) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object Compare;
				if( !node.TryGetAttribute(shell , 1 , out Compare) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double ValueNumber;
				try{
					ValueNumber = Convert.ToDouble(Value);
				}catch{
					// A conversion failure on any pass, not just the first, ends the loop with
					// this error.
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double CompareNumber;
				try{
					CompareNumber = Convert.ToDouble(Compare);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(ValueNumber < CompareNumber) {
					Result = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(Result == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(Result != XMLSReturn.XMLS_OK){
					return Result;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Like Less but with &lt;=, so the 0-to-3 example runs the body four times.
		/// </summary>
		public static XMLSReturn LessEqual(XMLSShell shell , XMLSNode node){
			XMLSReturn Result;
			while(true){
				//把變數讀進來
				object Value;
				if( !node.TryGetAttribute(shell , 0 , out Value) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object Compare;
				if( !node.TryGetAttribute(shell , 1 , out Compare) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double ValueNumber;
				try{
					ValueNumber = Convert.ToDouble(Value);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double CompareNumber;
				try{
					CompareNumber = Convert.ToDouble(Compare);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(ValueNumber <= CompareNumber) {
					Result = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(Result == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(Result != XMLSReturn.XMLS_OK){
					return Result;
				}

			}

			return XMLSReturn.XMLS_OK;
		}

//------------------------------

		public static XMLSReturn Greater(XMLSShell shell , XMLSNode node){
			// Repeats while value > compare; equal values stop the loop before the body runs.
			XMLSReturn Result;
			while(true){
				//把變數讀進來
				object Value;
				if( !node.TryGetAttribute(shell , 0 , out Value) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object Compare;
				if( !node.TryGetAttribute(shell , 1 , out Compare) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double ValueNumber;
				try{
					ValueNumber = Convert.ToDouble(Value);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double CompareNumber;
				try{
					CompareNumber = Convert.ToDouble(Compare);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(ValueNumber > CompareNumber) {
					Result = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(Result == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(Result != XMLSReturn.XMLS_OK){
					return Result;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Repeats while value &gt;= compare, so the body still runs when the values are equal.
		/// </summary>
		public static XMLSReturn GreaterEqual(XMLSShell shell , XMLSNode node){
			XMLSReturn Result;
			while(true){
				//把變數讀進來
				object Value;
				if( !node.TryGetAttribute(shell , 0 , out Value) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object Compare;
				if( !node.TryGetAttribute(shell , 1 , out Compare) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double ValueNumber;
				try{
					ValueNumber = Convert.ToDouble(Value);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double CompareNumber;
				try{
					CompareNumber = Convert.ToDouble(Compare);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(ValueNumber >= CompareNumber) {
					Result = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(Result == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(Result != XMLSReturn.XMLS_OK){
					return Result;
				}

			}

			return XMLSReturn.XMLS_OK;
		}



	}
}
