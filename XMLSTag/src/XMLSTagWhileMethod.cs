using System;
using WELVINIA;
using XMLSCore;


namespace XMLSTag {
	class XMLSTagWhileMethod{
		public static XMLSReturn Equal(XMLSShell shell , XMLSNode node){
			XMLSReturn ServerReturn = XMLSReturn.XMLS_OK;
			while(true){
				//把變數讀進來
				object Old;
				if( !node.TryGetAttribute(shell , 0 , out Old) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object New;
				if( !node.TryGetAttribute(shell , 1 , out New) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				if( Old == null || New == null ){
					if(Old == New){
						ServerReturn = shell.Script.Parse(shell , node);
					}else{
						break;
					}
				}else if( Old is Double && New is Double ){

					if( Convert.ToDouble(Old) == Convert.ToDouble(New) ){
						ServerReturn = shell.Script.Parse(shell , node);
					}else{
						break;
					}

				}else if( Convert.ToString(Old) == Convert.ToString(New) ){

					ServerReturn = shell.Script.Parse(shell , node);

				}else{
					break;
				}
				
				if(ServerReturn == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(ServerReturn != XMLSReturn.XMLS_OK){
					return ServerReturn;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		public static XMLSReturn NotEqual(XMLSShell shell , XMLSNode node){
			XMLSReturn ServerReturn;
			while(true){
				//把變數讀進來
				object Old;
				if( !node.TryGetAttribute(shell , 0 , out Old) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object New;
				if( !node.TryGetAttribute(shell , 1 , out New) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				if( Old == null || New == null ){
					if(Old != New){
						ServerReturn = shell.Script.Parse(shell , node);
					}else{
						break;
					}
				}else if( Old is Double && New is Double ){

					if( Convert.ToDouble(Old) != Convert.ToDouble(New) ){
						ServerReturn = shell.Script.Parse(shell , node);
					}else{
						break;
					}

				}else if( Convert.ToString(Old) != Convert.ToString(New) ){

					ServerReturn = shell.Script.Parse(shell , node);

				}else{
					break;
				}
				
				if(ServerReturn == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(ServerReturn != XMLSReturn.XMLS_OK){
					return ServerReturn;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		public static XMLSReturn Less(XMLSShell shell , XMLSNode node){
			XMLSReturn ServerReturn;
			while(true){
				//把變數讀進來
				object Old;
				if( !node.TryGetAttribute(shell , 0 , out Old) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object New;
				if( !node.TryGetAttribute(shell , 1 , out New) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double OldValue;
				try{
					OldValue = Convert.ToDouble(Old);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double NewValue;
				try{
					NewValue = Convert.ToDouble(New);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(OldValue < NewValue) {
					ServerReturn = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(ServerReturn == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(ServerReturn != XMLSReturn.XMLS_OK){
					return ServerReturn;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		public static XMLSReturn LessEqual(XMLSShell shell , XMLSNode node){
			XMLSReturn ServerReturn;
			while(true){
				//把變數讀進來
				object Old;
				if( !node.TryGetAttribute(shell , 0 , out Old) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object New;
				if( !node.TryGetAttribute(shell , 1 , out New) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double OldValue;
				try{
					OldValue = Convert.ToDouble(Old);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double NewValue;
				try{
					NewValue = Convert.ToDouble(New);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(OldValue <= NewValue) {
					ServerReturn = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(ServerReturn == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(ServerReturn != XMLSReturn.XMLS_OK){
					return ServerReturn;
				}

			}

			return XMLSReturn.XMLS_OK;
		}

//------------------------------

		public static XMLSReturn Greater(XMLSShell shell , XMLSNode node){
			XMLSReturn ServerReturn;
			while(true){
				//把變數讀進來
				object Old;
				if( !node.TryGetAttribute(shell , 0 , out Old) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object New;
				if( !node.TryGetAttribute(shell , 1 , out New) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double OldValue;
				try{
					OldValue = Convert.ToDouble(Old);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double NewValue;
				try{
					NewValue = Convert.ToDouble(New);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(OldValue > NewValue) {
					ServerReturn = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(ServerReturn == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(ServerReturn != XMLSReturn.XMLS_OK){
					return ServerReturn;
				}

			}

			return XMLSReturn.XMLS_OK;
		}


		public static XMLSReturn GreaterEqual(XMLSShell shell , XMLSNode node){
			XMLSReturn ServerReturn;
			while(true){
				//把變數讀進來
				object Old;
				if( !node.TryGetAttribute(shell , 0 , out Old) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}
				//把數式讀進來
				object New;
				if( !node.TryGetAttribute(shell , 1 , out New) ){
					return XMLSReturn.XMLS_ERROR_CONTINUE;
				}

				double OldValue;
				try{
					OldValue = Convert.ToDouble(Old);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 0);
				}

				double NewValue;
				try{
					NewValue = Convert.ToDouble(New);
				}catch{
					return shell.ThrowError(node , XMLSError.XMLS_ERROR_OTHER , 1);
				}

				if(OldValue >= NewValue) {
					ServerReturn = shell.Script.Parse(shell , node);
				}else{
					break;
				}

				if(ServerReturn == XMLSReturn.XMLS_ON_BREAK){
					break;
				}else if(ServerReturn != XMLSReturn.XMLS_OK){
					return ServerReturn;
				}

			}

			return XMLSReturn.XMLS_OK;
		}



	}
}
