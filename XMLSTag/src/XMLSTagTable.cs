/*
 * Routes a table tag's methods by code. GetMethodCode maps each name to an array whose first
 * element is the code Parse switches on, and GetParameters lists the parameter names for that
 * code. getString, getNumber and getDatetime have separate codes 5, 6 and 7 but share one GetValue
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using WELVINIA;
using XMLSCore;
using XMLSDb;
namespace XMLSTag
{
	internal class XMLSTagTable
	{
		public static XMLSReturn Parse( XMLSShell shell , XMLSNode node )
		{
			switch( node.MethodCode )
			{
				case 1:
				{
					return XMLSTagTableMethod.Get( shell , node );
				}
				case 2:
				{
					return XMLSTagTableMethod.Count( shell , node );
				}
				case 3:
				{
					return XMLSTagTableMethod.List( shell , node );
				}
				case 4:
				{
					return XMLSTagTableMethod.Foreach( shell , node );
				}
				case 5:
				{
					// Codes 5, 6 and 7 all reach GetValue with the same node, whose MethodCode
					// still holds the code that was chosen.
					return XMLSTagTableMethod.GetValue( shell , node );
				}
				case 6:
				{
					return XMLSTagTableMethod.GetValue( shell , node );
				}
				case 7:
				{
					return XMLSTagTableMethod.GetValue( shell , node );
				}
				case 8:
				{
					return XMLSTagTableMethod.GetMap( shell , node );
				}
				case 9:
				{
					return XMLSTagTableMethod.GetArray( shell , node );
				}
				// Unmatched codes, including 0, return Normal without calling any table method.
				default:
					return XMLSReturn.Normal;
			}
		}
		
		public static int[] GetMethodCode( string name )
		{
			switch( name )
			{
				case "get":
					return new int[]{ 1 , 340 };
				case "count":
					return new int[]{ 2 , 280 };
				case "list":
					return new int[]{ 3 , 270 };
				case "foreach":
					// The foreach entry is the only one here whose second element is -1.
					return new int[]{ 4 , -1 };
				
				case "getString":
					return new int[]{ 5 , 270 };
				case "getNumber":
					return new int[]{ 6 , 280 };
				case "getDatetime":
					return new int[]{ 7 , 290 };
				
				case "getMap":
					return new int[]{ 8 , 310 };
				
				case "getArray":
					return new int[]{ 9 , 320 };
				default:
					return null;
			}
		}
		
		public static string[] GetParameters( int methodCode )
		{
			switch( methodCode )
			{
				case 1:
					return new string[]{ "id" };
				case 2:
					// count takes no parameters, so it returns null just as an unknown code does.
					return null;
				case 3:
					// list takes a format plus the two variable names that foreach also takes,
					// varRow and varId.
					return new string[]{ "format" , "varRow" , "varId" };
				case 4:
					return new string[]{ "varRow" , "varId" };
				
				case 5:
					return new string[]{ "id" , "key" };
				case 6:
					return new string[]{ "id" , "key" };
				case 7:
					return new string[]{ "id" , "key" };
				
				case 8:
					return new string[]{ "id" , "key" };
				
				case 9:
					return new string[]{ "id" , "key" };
				
				default:
					return null;
			}
		}
	}
}
