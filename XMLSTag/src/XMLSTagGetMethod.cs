/*
 * Reads and writes values in the environment's QueryString for the query tag. Get returns one
 * value, Map returns a Hashtable keyed by name, Array returns an ArrayList in key order, and Set
 * stores a value back so later reads see it. Attribute 0 names the key, or for Map and Array
 * several keys joined by '|'. The optional attribute 1 is a test that either arrives as an
 * XMLSTest or is parsed from its text, and a failing test aborts with a warning.
 */
using System;
using System.Collections;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagGetMethod
	{
		
		public static XMLSReturn Get(XMLSShell shell,XMLSNode node)
		{
			string varId;
			if(!node.TryGetAttribute(shell,0,out varId))
				return XMLSReturn.ERROR;
			
			string value=shell.Environ.QueryString[varId];
			
			if(node.ContainsAttribute(1))
			{
				object obj;
				if(!node.TryGetAttribute(shell,1,out obj))
					return XMLSReturn.ERROR;
				
				XMLSTest test;
				if(obj is XMLSTest)
					test=(XMLSTest)obj;
				else
				{
					test=new XMLSTest(shell,node);
					if(!test.TryParse(Convert.ToString(obj)))
						return test.ThrowError();
				}
				
				// Test takes value by ref, so it may replace the value before the value is
				// returned.
				if(!test.Test(ref value))
					return test.ThrowWarn();
			}
			
			node.SetReturnValue(shell,value);
			
			return XMLSReturn.SUCCESS;
		}
		
		public static XMLSReturn Set(XMLSShell shell,XMLSNode node)
		{
			string varId;
			if(!node.TryGetAttribute(shell,0,out varId))
				return XMLSReturn.ERROR;
			
			string value;
			if(!node.TryGetAttribute(shell,1,out value))
				return XMLSReturn.ERROR;
            
			// This overwrites or adds the key, so later Get, Map or Array calls on it see this
			// value.
			shell.Environ.QueryString[varId]=value;
			
			return XMLSReturn.SUCCESS;
		}
		
		public static XMLSReturn Map(XMLSShell shell,XMLSNode node)
		{
			string ids;
			if(!node.TryGetAttribute(shell,0,out ids))
				return XMLSReturn.ERROR;
			
			// With ids "a|b", keys is {"a","b"}. An empty string gives one empty key.
			string[] keys=ids.Split('|');
			
			string value;
			Hashtable varValues=new Hashtable();
            
			if(node.ContainsAttribute(1))
			{
				object obj;
				if(!node.TryGetAttribute(shell,1,out obj))
					return XMLSReturn.ERROR;
				
				XMLSTest test;
				if(obj is XMLSTest)
					test=(XMLSTest)obj;
				else
				{
					test=new XMLSTest(shell,node);
					if(!test.TryParse(Convert.ToString(obj)))
						return test.ThrowError();
				}
				
				for(int i=0;i<keys.Length;i++)
				{
					value=shell.Environ.QueryString[keys[i]];
					
					// The first key whose value fails the test stops the loop, and no return value
					// is set.
					if(test.Test(keys[i],ref value))
						varValues[keys[i]]=value;
					else
						return test.ThrowWarn();
				}
			}
			else
			{
				for(int i=0;i<keys.Length;i++)
				{
					value=shell.Environ.QueryString[keys[i]];
					// A duplicate key overwrites the same Hashtable entry, whereas Array adds one
					// element for each key.
					varValues[keys[i]]=value;
				}
			}
			
			node.SetReturnValue(shell,varValues);
			
			return XMLSReturn.SUCCESS;
		}
		
		public static XMLSReturn Array(XMLSShell shell,XMLSNode node)
		{
			string ids;
			if(!node.TryGetAttribute(shell,0,out ids))
				return XMLSReturn.ERROR;
			
			string[] keys=ids.Split('|');
			
			string value;
			ArrayList varValues=new ArrayList();
            
			if(node.ContainsAttribute(1))
			{
				object obj;
				if(!node.TryGetAttribute(shell,1,out obj))
					return XMLSReturn.ERROR;
				
				XMLSTest test;
				if(obj is XMLSTest)
					test=(XMLSTest)obj;
				else
				{
					test=new XMLSTest(shell,node);
					if(!test.TryParse(Convert.ToString(obj)))
						return test.ThrowError();
				}
				
				for(int i=0;i<keys.Length;i++)
				{
					value=shell.Environ.QueryString[keys[i]];
					
					if(test.Test(keys[i],ref value))
						varValues.Add(value);
					else
						return test.ThrowWarn();
				}
			}
			else
			{
				for(int i=0;i<keys.Length;i++)
				{
					value=shell.Environ.QueryString[keys[i]];
					varValues.Add(value);
				}
			}
			
			node.SetReturnValue(shell,varValues);
			
			return XMLSReturn.SUCCESS;
		}
		
	}
}
