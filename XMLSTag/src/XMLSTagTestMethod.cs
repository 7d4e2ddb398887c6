/*
 * Static handlers evaluate a script node's positional attributes and store one result on it. Each
 * reads inputs with node.TryGetAttribute, computes a value, saves it with node.SetReturnValue and
 * returns XMLS_OK. If a needed attribute cannot be read, it returns XMLS_ERROR_CONTINUE without
 * setting a value. New stores an XMLSTest as the node's value, and Verify and GetErrorMessage
 * later fetch it back through node.TryGetRef. The other checks return 1 or 0, while the
 * comparisons pick attribute 2 or attribute 3 as their result.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using WELVINIA;
using XMLSCore;

namespace XMLSTag {
	class XMLSTagTestMethod{
		public static XMLSReturn New(XMLSShell shell , XMLSNode node){
			string Message;
			// Attribute 0 is the text given to XMLSTest.TryParse; if it can't be read, no XMLSTest
			// is created.
			if( !node.TryGetAttribute(shell , 0 , out Message) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			XMLSTest Test = new XMLSTest(shell , node);
			// A parse failure is reported by the XMLSTest's own ThrowError, not by the shell.
			if(!Test.TryParse(Message)){
				return Test.ThrowError();
			}

			// The XMLSTest itself is the node's value, which is the object Verify and
			// GetErrorMessage look for through TryGetRef.
			node.SetReturnValue(shell , Test);
			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Runs the referenced XMLSTest against attribute 0 and stores
		/// Convert.ToInt32(Test.IsError()), so the result is 1 when IsError is true and 0
		/// otherwise.
		/// </summary>
		public static XMLSReturn Verify(XMLSShell shell , XMLSNode node){
			//取得來源物件的代號
			object Ref;
			if( !node.TryGetRef(shell , out Ref) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			//如果沒有來源物件則為錯誤
			if(!(Ref is XMLSTest)) {
				// A null reference also lands here, because `is` is false for null.
				return shell.ThrowRef(node , XMLSError.XMLS_ERROR_OTHER);
			}
			// Test.Test takes this by ref and may rewrite it, but the rewritten text is never read
			// back.
			string sRef;
			XMLSTest Test = Ref as XMLSTest;

			//取得需要被驗証的值
			object Object;
			if( !node.TryGetAttribute(shell , 0 , out Object) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			//如果為陣列時則處理陣列的方式
			if( Object is Hashtable ){
				// For a Hashtable, each key is the test key and its value is the tested text, so
				// attribute 1 is not needed. Hashtable order is unspecified, so which entries run
				// before a break is not fixed.
				Hashtable Table = Object as Hashtable;
				foreach(DictionaryEntry Entry in Table){
					sRef = Convert.ToString(Entry.Value);
					// The first entry that fails ends the loop, and the remaining entries are not
					// tested.
					if(!Test.Test(Convert.ToString(Entry.Key) , ref sRef)){
						break;
					}
				}

			}else if( Object is ArrayList ){
				string sKey;
				// For a list, attribute 1 gives one key that is used for every element.
				if( !node.TryGetAttribute(shell , 1 , out sKey) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;				
				}
				ArrayList List = Object as ArrayList;
				for(int I = 0 ; I < List.Count ; I++){
					sRef = Convert.ToString(List[I]);
					if(!Test.Test(sKey , ref sRef)){
						break;
					}
				}

			}else{
				// Any other value, including null (which Convert.ToString turns into an empty
				// string), is tested as a single string.
				sRef = Convert.ToString(Object);
				string sKey;
				if( !node.TryGetAttribute(shell , 1 , out sKey) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;				
				}
				// The bool result is ignored; the outcome is read only through IsError below.
				Test.Test(sKey , ref sRef);
		
			}

			node.SetReturnValue(shell , Convert.ToInt32(Test.IsError()));

			return XMLSReturn.XMLS_OK;
		}

		//--------------------------------------------------------

		public static XMLSReturn GetErrorMessage(XMLSShell shell , XMLSNode node){
			//取得來源物件的代號
			object Ref;
			if( !node.TryGetRef(shell , out Ref) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			//如果沒有來源物件則為錯誤
			if(!(Ref is XMLSTest)) {
				return shell.ThrowRef(node , XMLSError.XMLS_ERROR_OTHER);
			}
			XMLSTest Test = Ref as XMLSTest;

			// Only reads the referenced XMLSTest and runs no test.
			node.SetReturnValue(shell , Test.GetErrorMessage());
			return XMLSReturn.XMLS_OK;

		}

		

		/// <summary>
		/// Stores 1 when attribute 0 passes XMLSVerify.IsNumeric, or every element does if it is an
		/// ArrayList; otherwise it stores 0. An empty list gives 1 because the loop never runs. A
		/// Hashtable is not handled element by element and is checked through Convert.ToString.
		/// </summary>
		public static XMLSReturn IsNumber(XMLSShell shell , XMLSNode node){
			object Number;
			if( !node.TryGetAttribute(shell , 0 , out Number) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			int Success = 1;
			if(Number is ArrayList){
				ArrayList List = Number as ArrayList;
				for(int I=0 ; I<List.Count ; I++ ){
					if(!XMLSVerify.IsNumeric(Convert.ToString(List[I]))){
						Success = 0;
						break;
					}
				}

			}else{
				if(!XMLSVerify.IsNumeric(Convert.ToString(Number))){
					Success = 0;
				}
			}
			
			node.SetReturnValue(shell , Success);

			return XMLSReturn.XMLS_OK;
		}

		
		/// <summary>
		/// Stores 1 as soon as one element (or the single value) fails IsNumeric, so for any input
		/// it stores 1 minus what IsNumber stores. An empty list gives 0.
		/// </summary>
		public static XMLSReturn NotNumber(XMLSShell shell , XMLSNode node){
			object Number;
			if( !node.TryGetAttribute(shell , 0 , out Number) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			int Success = 0;
			if(Number is ArrayList){
				ArrayList List = Number as ArrayList;
				for(int I=0 ; I<List.Count ; I++ ){
					if(!XMLSVerify.IsNumeric(Convert.ToString(List[I]))){
						Success = 1;
						break;
					}
				}

			}else{
				if(!XMLSVerify.IsNumeric(Convert.ToString(Number))){
					Success = 1;
				}
			}
			
			node.SetReturnValue(shell , Success);

			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Same scheme as IsNumber, but uses XMLSVerify.IsDateTime: 1 only if every element passes,
		/// and 1 for an empty list.
		/// </summary>
		public static XMLSReturn IsDatetime(XMLSShell shell , XMLSNode node){
			object Datetime;
			if( !node.TryGetAttribute(shell , 0 , out Datetime) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			int Success = 1;
			if(Datetime is ArrayList){
				ArrayList List = Datetime as ArrayList;
				for(int I=0 ; I<List.Count ; I++ ){
					if(!XMLSVerify.IsDateTime(Convert.ToString(List[I]))){
						Success = 0;
						break;
					}
				}

			}else{
				if(!XMLSVerify.IsDateTime(Convert.ToString(Datetime))){
					Success = 0;
				}
			}
			
			node.SetReturnValue(shell , Success);

			return XMLSReturn.XMLS_OK;
		}

		
		/// <summary>
		/// The complement of IsDatetime: 1 when any element fails IsDateTime, and 0 for an empty
		/// list.
		/// </summary>
		public static XMLSReturn NotDatetime(XMLSShell shell , XMLSNode node){
			object Datetime;
			if( !node.TryGetAttribute(shell , 0 , out Datetime) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			int Success = 0;
			if(Datetime is ArrayList){
				ArrayList List = Datetime as ArrayList;
				for(int I=0 ; I<List.Count ; I++ ){
					if(!XMLSVerify.IsDateTime(Convert.ToString(List[I]))){
						Success = 1;
						break;
					}
				}

			}else{
				if(!XMLSVerify.IsDateTime(Convert.ToString(Datetime))){
					Success = 1;
				}
			}
			
			node.SetReturnValue(shell , Success);

			return XMLSReturn.XMLS_OK;
		}



		/// <summary>
		/// Stores 1 when every element matches the .NET regular expression in attribute 1.
		/// Regex.IsMatch finds a match anywhere unless the pattern is anchored, so "12a" matches
		/// \d+ while ^\d+$ rejects it.
		/// </summary>
		public static XMLSReturn IsMatch(XMLSShell shell , XMLSNode node){
			object Obj;
			if( !node.TryGetAttribute(shell , 0 , out Obj) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}
			string Pattern;
			// The pattern is read before the value is examined, so a missing pattern stops the
			// handler even for an empty list.
			if( !node.TryGetAttribute(shell , 1 , out Pattern) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			int Success = 1;
			if(Obj is ArrayList){
				ArrayList List = Obj as ArrayList;
				for(int I=0 ; I<List.Count ; I++ ){
					if(!Regex.IsMatch(Convert.ToString(List[I]) , Pattern )){
						Success = 0;
						break;
					}
				}

			}else{
				if(!Regex.IsMatch(Convert.ToString(Obj) , Pattern )){
					Success = 0;
				}
			}
			
			node.SetReturnValue(shell , Success);

			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// The complement of IsMatch: 1 when any element fails to match, and 0 for an empty list.
		/// </summary>
		public static XMLSReturn NotMatch(XMLSShell shell , XMLSNode node){
			object Obj;
			if( !node.TryGetAttribute(shell , 0 , out Obj) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}
			string Pattern;
			if( !node.TryGetAttribute(shell , 1 , out Pattern) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;				
			}

			int Success = 0;
			if(Obj is ArrayList){
				ArrayList List = Obj as ArrayList;
				for(int I=0 ; I<List.Count ; I++ ){
					if(!Regex.IsMatch(Convert.ToString(List[I]) , Pattern )){
						Success = 1;
						break;
					}
				}

			}else{
				if(!Regex.IsMatch(Convert.ToString(Obj) , Pattern )){
					Success = 1;
				}
			}
			
			node.SetReturnValue(shell , Success);

			return XMLSReturn.XMLS_OK;
		}


//---------------------------

		public static XMLSReturn Select(XMLSShell shell , XMLSNode node){
			// Looks up key attribute 0 in a table taken from attribute 1 and falls back to
			// attribute 2 on a miss. For example, the string "a:1|b:2" becomes {a:"1", b:"2"}, so
			// key "b" yields "2" and key "c" yields attribute 2.
			Hashtable Table;
			
			//讀入欲搜尋的 Key
			string Key;
			if( !node.TryGetAttribute(shell , 0 , out Key) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			//讀入真實值
			object Value;
			if( !node.TryGetAttribute(shell , 1 , out Value) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			//判斷該值是否為 HashTable 格式
			if( Value is Hashtable ){
				Table = Value as Hashtable;
			}
			
			//如果該節點尚未載入過 Hashtable 時則載入 以節省效能
			else if( node.Instance == null ){
				// The string is parsed only while node.Instance is null. Later runs on the same
				// node reuse the cached table and ignore the current text of attribute 1, even if
				// it has changed.
				Table = new Hashtable();
				// Pieces without ':' are skipped, "a:1:x" keeps only "1", and a repeated key keeps
				// its last value.
				foreach(string Read in Convert.ToString(Value).Split('|')){
					string[] Strings = Read.Split(':');
					if(Strings.Length > 1){
						Table[Strings[0]] = Strings[1];
					}
				}

			}else{
				// Reuses the table that an earlier run cached on this node.
				Table = (Hashtable)node.Instance;
			}
			

			//儲存至暫存區內
			node.Instance = Table;

			//判斷該 Key 是否存在於 Hashtable 中
			if( Table.ContainsKey(Key) ){
				// A parsed table returns strings, while a Hashtable passed in returns whatever
				// objects it holds.
				node.SetReturnValue(shell , Table[Key]);
				
			}else{
				
				//讀取第三個變子 當做預設值
				if( !node.TryGetAttribute(shell , 2 , out Value) ){
					// Attribute 2 is read only on a miss, so a hit needs no third attribute.
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				node.SetReturnValue(shell , Value);
			}

			return XMLSReturn.XMLS_OK;
		}




//--------------------------

		public static XMLSReturn Greater(XMLSShell shell , XMLSNode node){
			//讀入被判定的值
			object Value;
			// Converts attributes 0 and 1 to double and stores attribute 2 when value > compare,
			// otherwise attribute 3. For example, "5" against 3 gives attribute 2, and 3 against 3
			// gives attribute 3.
			if( !node.TryGetAttribute(shell , 0 , out Value) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			//讀入判定值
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

			object ReturnValue;

			//判斷該值
			if(ValueNumber > CompareNumber) {
				// Only the branch that is taken reads its attribute, so the other result attribute
				// is never read.
				if( !node.TryGetAttribute(shell , 2 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}else{
				if( !node.TryGetAttribute(shell , 3 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}

			//儲存
			node.SetReturnValue(shell , ReturnValue);

			return XMLSReturn.XMLS_OK;
		}



		/// <summary>
		/// Equality rules: two nulls are equal, and one null is unequal. Two Doubles compare as
		/// numbers. Anything else compares by Convert.ToString, so Double 2 and "2" are equal but
		/// "2.0" and Double 2 are not.
		/// </summary>
		public static XMLSReturn Equal(XMLSShell shell , XMLSNode node){
			//讀入被判定的值
			object Value;
			if( !node.TryGetAttribute(shell , 0 , out Value) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			//讀入判定值
			object Compare;
			if( !node.TryGetAttribute(shell , 1 , out Compare) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			bool Yes = false;
			//判斷該值
			if( Value == null || Compare == null ){
				// One side is already null here, so this is true only when both are null.
				if(Value == Compare){
					Yes = true;
				}
			}else if( Value is Double && Compare is Double ){
				// Exact double equality, so 0.1+0.2 does not equal 0.3.
				if( Convert.ToDouble(Value) == Convert.ToDouble(Compare) ){
					Yes = true;
				}
			}else if( Convert.ToString(Value) == Convert.ToString(Compare) ){
				Yes = true;
			}
			
			object ReturnValue;
			if(Yes){
				if( !node.TryGetAttribute(shell , 2 , out ReturnValue)){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}else{
				if( !node.TryGetAttribute(shell , 3 , out ReturnValue)){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}
				
			//儲出判定的值
			node.SetReturnValue(shell , ReturnValue);
			
			return XMLSReturn.XMLS_OK;
		}

//--------------------------

		public static XMLSReturn Less(XMLSShell shell , XMLSNode node){
			// Same as Greater but with a strict <: 3 against 3 gives attribute 3.
			object Value;
			if( !node.TryGetAttribute(shell , 0 , out Value) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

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

			object ReturnValue;

			if(ValueNumber < CompareNumber) {
				if( !node.TryGetAttribute(shell , 2 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}else{
				if( !node.TryGetAttribute(shell , 3 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}
		
			node.SetReturnValue(shell , ReturnValue);
			
			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Like Less but with &lt;=, so 3 against 3 gives attribute 2.
		/// </summary>
		public static XMLSReturn LessEqual(XMLSShell shell , XMLSNode node){
			object Value;
			if( !node.TryGetAttribute(shell , 0 , out Value) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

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

			object ReturnValue;

			if(ValueNumber <= CompareNumber) {
				if( !node.TryGetAttribute(shell , 2 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}else{
				if( !node.TryGetAttribute(shell , 3 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}
		
			node.SetReturnValue(shell , ReturnValue);
			
			return XMLSReturn.XMLS_OK;
		}


		/// <summary>
		/// Like Greater but with &gt;=, so equal numbers give attribute 2.
		/// </summary>
		public static XMLSReturn GreaterEqual(XMLSShell shell , XMLSNode node){
			//讀入被判定的值
			object Value;
			if( !node.TryGetAttribute(shell , 0 , out Value) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			//讀入判定值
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

			object ReturnValue;

			//判斷該值
			if(ValueNumber >= CompareNumber) {
				if( !node.TryGetAttribute(shell , 2 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}else{
				if( !node.TryGetAttribute(shell , 3 , out ReturnValue) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}

			//儲存
			node.SetReturnValue(shell , ReturnValue);

			return XMLSReturn.XMLS_OK;
		}



		/// <summary>
		/// Uses the same null, Double and string rules as Equal, and stores attribute 2 exactly
		/// when Equal would store attribute 3.
		/// </summary>
		public static XMLSReturn NotEqual(XMLSShell shell , XMLSNode node){
			//讀入被判定的值
			object Value;
			if( !node.TryGetAttribute(shell , 0 , out Value) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			//讀入判定值
			object Compare;
			if( !node.TryGetAttribute(shell , 1 , out Compare) ){
				return XMLSReturn.XMLS_ERROR_CONTINUE;
			}

			bool Yes = false;
			//判斷該值
			if( Value == null || Compare == null ){
				if(Value != Compare){
					Yes = true;
				}
			}else if( Value is Double && Compare is Double ){
				if( Convert.ToDouble(Value) != Convert.ToDouble(Compare) ){
					Yes = true;
				}
			}else if( Convert.ToString(Value) != Convert.ToString(Compare) ){
				Yes = true;
			}
			
			object ReturnValue;
			if(Yes){
				if( !node.TryGetAttribute(shell , 2 , out ReturnValue)){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}else{
				if( !node.TryGetAttribute(shell , 3 , out ReturnValue)){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
			}

			//儲存判定的值
			node.SetReturnValue(shell , ReturnValue);
			
			return XMLSReturn.XMLS_OK;
		}




	}
}
