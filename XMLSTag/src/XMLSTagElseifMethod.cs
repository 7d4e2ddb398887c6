/*
 * Handlers for a conditional branch tag, one per kind of test. Each handler reads its operands
 * from the node's attributes by position (index 0, then index 1) and checks a condition. If the
 * condition holds, it runs the node's body through shell.Script.Parse and returns Abort when the
 * body finishes with Normal, so the caller can tell a taken branch from an untaken one. If the
 * condition is false, it returns Normal without touching the body. A failed attribute read returns
 * Failure, and an operand that cannot be made numeric is reported through shell.ThrowError with
 * that attribute's index.
 */
using System;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	internal class XMLSTagElseifMethod
	{
		public static XMLSReturn Default( XMLSShell shell , XMLSNode node )
		{
			object result;
			if( !node.TryGetAttribute( shell , 0 , out result ) )
				return XMLSReturn.Failure;
			
			// Truthiness rules: null is false, a string is true when non-empty (so "0" is true),
			// an int or double is true when non-zero (0.0 is false), and any other object type is
			// true.
			bool run = false;
			if( result != null )
			{
				if( result is string )
				{
					if( result.ToString() != "" )
						run = true;
				}
				else if( result is double || result is int )
				{
					if( Convert.ToDouble( result ) != 0 )
						run = true;
				}
				else
				{
					run = true;
				}
			}
			
			if( run )
			{
				XMLSReturn r = shell.Script.Parse( shell , node );
				// Only a Normal body result is changed to Abort; any other result, such as
				// Failure, is passed through as it is.
				if( r == XMLSReturn.Normal )
					return XMLSReturn.Abort;
				return r;
			}
			return XMLSReturn.Normal;
		}
		
		public static XMLSReturn Equal( XMLSShell shell , XMLSNode node )
		{
			bool run = false;
			
			object source;
			if( node.TryGetAttribute( shell , 0 , out source ) == false )
				return XMLSReturn.Failure;
			
			object exp;
			if( node.TryGetAttribute( shell , 1 , out exp ) == false )
				return XMLSReturn.Failure;
			
			// Numbers are compared numerically only when both operands are double. Every other
			// non-null pair is compared as strings, so int 2 and string "2" are equal.
			if( source != null 
			&&  exp != null )
			{
				if( source is double && exp is double )
				{
					if( Convert.ToDouble( source ) == Convert.ToDouble( exp ) )
						run = true;
				}
				else
				{
					if( Convert.ToString( source ) == Convert.ToString( exp ) )
						run = true;
				}
			}
			else if( source == exp )
			{
				run = true;
			}
			if( run )
			{
				XMLSReturn r = shell.Script.Parse( shell , node );
				if( r == XMLSReturn.Normal )
					return XMLSReturn.Abort;
				return r;
			}
			return XMLSReturn.Normal;
		}
		
		public static XMLSReturn NotEqual( XMLSShell shell , XMLSNode node )
		{
			bool run = false;
			
			object source;
			if( node.TryGetAttribute( shell , 0 , out source ) == false )
				return XMLSReturn.Failure;
			
			object exp;
			if( node.TryGetAttribute( shell , 1 , out exp ) == false )
				return XMLSReturn.Failure;
			
			// This mirrors Equal with the test inverted; a pair like int 2 and "3" compares as
			// strings and runs the body.
			if( source != null 
			&&  exp != null )
			{
				if( source is double && exp is double )
				{
					if( Convert.ToDouble( source ) != Convert.ToDouble( exp ) )
						run = true;
				}
				else
				{
					if( Convert.ToString( source ) != Convert.ToString( exp ) )
						run = true;
				}
			}
			else if( source != exp )
			{
				run = true;
			}
			
			if( run )
			{
				XMLSReturn r = shell.Script.Parse( shell , node );
				if( r == XMLSReturn.Normal )
					return XMLSReturn.Abort;
				return r;
			}
			return XMLSReturn.Normal;
		}
		
		public static XMLSReturn Less( XMLSShell shell , XMLSNode node )
		{
			object source;
			if( node.TryGetAttribute( shell , 0 , out source ) == false )
				return XMLSReturn.Failure;
			
			object exp;
			if( node.TryGetAttribute( shell , 1 , out exp ) == false )
				return XMLSReturn.Failure;
			
			double sourceValue;
			try
			{
				sourceValue = Convert.ToDouble( source );
			}
			catch
			{
				return shell.ThrowError( node , XMLSError.Format , 0 );
			}
			double expValue;
			try
			{
				expValue = Convert.ToDouble( exp );
			}
			catch
			{
				// Index 1 identifies the second attribute as the one that failed conversion.
				return shell.ThrowError( node , XMLSError.Format , 1 );
			}
			
			// Both operands are now doubles, so mixed types like int 1 and "2" compare numerically
			// here, unlike in Equal.
			if( sourceValue < expValue )
			{
				XMLSReturn r = shell.Script.Parse( shell , node );
				if( r == XMLSReturn.Normal )
					return XMLSReturn.Abort;
				return r;
			}
			return XMLSReturn.Normal;
		}
		
		public static XMLSReturn LessEqual( XMLSShell shell , XMLSNode node )
		{
			
			object source;
			if( node.TryGetAttribute( shell , 0 , out source ) == false )
				return XMLSReturn.Failure;
			object exp;
			if( node.TryGetAttribute( shell , 1 , out exp ) == false )
				return XMLSReturn.Failure;
			
			double sourceValue;
			try
			{
				sourceValue = Convert.ToDouble( source );
			}
			catch
			{
				return shell.ThrowError( node , XMLSError.Format , 0 );
			}
			double expValue;
			try
			{
				expValue = Convert.ToDouble( exp );
			}
			catch
			{
				return shell.ThrowError( node , XMLSError.Format , 1 );
			}
			
			// This has the same conversion and error rules as Less, but equal values such as 2 and
			// "2" also run the body.
			if( sourceValue <= expValue )
			{
				XMLSReturn r = shell.Script.Parse( shell , node );
				if( r == XMLSReturn.Normal )
					return XMLSReturn.Abort;
				return r;
			}
			return XMLSReturn.Normal;
		}
		
		public static XMLSReturn Greater( XMLSShell shell , XMLSNode node )
		{
			object source;
			if( node.TryGetAttribute( shell , 0 , out source ) == false )
				return XMLSReturn.Failure;
			
			object exp;
			if( node.TryGetAttribute( shell , 1 , out exp ) == false )
				return XMLSReturn.Failure;
			
			double sourceValue;
			try
			{
				sourceValue = Convert.ToDouble( source );
			}
			catch
			{
				return shell.ThrowError( node , XMLSError.Format , 0 );
			}
			
			double expValue;
			try
			{
				expValue = Convert.ToDouble( exp );
			}
			catch
			{
				return shell.ThrowError( node , XMLSError.Format , 1 );
			}
			
			// This is a strict comparison: 2 against 2.0 does not run the body.
			if( sourceValue > expValue )
			{
				XMLSReturn r = shell.Script.Parse( shell , node );
				if( r == XMLSReturn.Normal )
					return XMLSReturn.Abort;
				return r;
			}
			return XMLSReturn.Normal;
		}
		
		public static XMLSReturn GreaterEqual( XMLSShell shell , XMLSNode node )
		{
			
			object source;
			if( node.TryGetAttribute( shell , 0 , out source ) == false )
				return XMLSReturn.Failure;
			
			object exp;
			if( node.TryGetAttribute( shell , 1 , out exp ) == false )
				return XMLSReturn.Failure;
			
			double sourceValue;
			try
			{
				sourceValue = Convert.ToDouble( source );
			}
			catch
			{
				return shell.ThrowError( node , XMLSError.Format , 0 );
			}
			
			double expValue;
			try
			{
				expValue = Convert.ToDouble( exp );
			}
			catch
			{
				return shell.ThrowError( node , XMLSError.Format , 1 );
			}
			
			// Equal values pass, so 2 against "2" runs the body and returns Abort when it finishes
			// normally.
			if( sourceValue >= expValue )
			{
				XMLSReturn r = shell.Script.Parse( shell , node );
				if( r == XMLSReturn.Normal )
					return XMLSReturn.Abort;
				return r;
			}
			return XMLSReturn.Normal;
		}
	}
}
