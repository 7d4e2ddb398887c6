using System;
using System.Text;
using WELVINIA;
using XMLSCore;
using System.Security.Cryptography;

namespace XMLSTag
{
	internal class XMLSTagNumberMethod
	{
		/// <summary>
		/// 숫자형의 초기값으로 사용됩니다.
		/// <example>
		/// cg\#
		/// var i = 0;
		/// var j = $number.Default(x:987.2);
		/// \#
		/// </example>
		/// </summary>
		/// <hint>변수를 선언할 때 초기값으로 대입되어집니다.</hint>
		/// <returns>전달된 매개변수의 실수형 값</returns>
		public static XMLSReturn Default(XMLSShell shell, XMLSNode node)
		{
			double value = 0;
			if (!node.TryGetAttribute(shell, 0, out value))
				return XMLSReturn.Error;
			node.SetReturnValue(shell, value);
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형으로 문자열을 표현하도록 하는 방식
		/// <example>
		/// <html>
		/// <body>
		/// \#
		/// var x = 0;
		/// var y = 0;
		/// $loop
		/// {
		/// $if(x &lt; 100)
		/// {
		/// x++;
		/// $number.Write(x:x);
		/// }
		/// }
		/// $var.Set(id:\#number, value:$number.Eval(x:150 * 790));
		/// $number.Write(x:$var.Get(\#number));
		/// \#
		/// </body>
		/// </html>
		/// </example>
		/// </summary>
		/// <hint>이 부분에 대한 권장사항 같은건 아직 없고
		/// 문자열을 그대로 파싱하여 Computing을 하는 방식을
		/// 사용하고 있으므로 function이 값을 반환하거나 Database 자료가
		/// 숫자형일 경우 null이나 다른 문자 데이터가 포함되지 않았는지 확인해야지
		/// 오류가 발생하지 않습니다.</hint>
		/// <returns>입력된 문자열을 Computing한 값을 숫자로 반환합니다.</returns>
		public static XMLSReturn Eval(XMLSShell shell, XMLSNode node)
		{
			string text;
			if (!node.TryGetAttribute(shell, 0, out text))
				return XMLSReturn.Error;
			XMLSTextFormat textFormat = new XMLSTextFormat(text);
			StringBuilder builder = new StringBuilder();
			XMLSReturn ret = textFormat.Parse(shell, node, builder);
			if (ret != XMLSReturn.Success)
			{
				return ret;
			}
			XMLSMathCompute compute = new XMLSMathCompute(builder.ToString());
			double result;
			try
			{
				result = compute.Compute();
			}
			catch
			{
				return shell.ThrowError(node, XMLSError.NumberComputeError, builder.ToString());
			}
			node.SetReturnValue(shell, result);
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn ToAbs(XMLSShell shell, XMLSNode node)
		{
			object number;
			if (!node.TryGetRef(shell, out number))
				return XMLSReturn.Error;
			double value = 0;
			try
			{
				value = Convert.ToDouble(number);
			}
			catch
			{
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			}
			node.SetReturnValue(shell, Math.Abs(value));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// <example>
		/// $number.Write(x:$number.Default(x:3));
		/// $number.Write(x:$number.ToAbs(x:$var.Get(myVar)));
		/// $number.Write(x:$number.Abs(x:-3));
		/// $number.Write(x:$number.Integer(x:3, 6));
		/// -3을 출력합니다.
		/// $number.Write(x:$number.Round(x:-3.4, 0));
		/// -3.4에 대한 반올림을 소수점 1째 까지 출력합니다.
		/// $number.Write(x:$number.Min(x:-3, 7));
		/// -3과 7중에 작은 값을 출력합니다.
		/// $number.Write(x:$number.Max(x:-3, 7));
		/// -3과 7중에 큰 값을 출력합니다.
		/// $number.Write(x:$number.ToRound(x:0, $var.Get(myVar)));
		/// - myVar의 정수형의 반올림한 값을 출력합니다.
		/// 이 인수의 하위함수들은 모두 숫자형이 아니면 오류가 발생합니다.
		/// $number.Write(x:$number.ToFloor(x:$var.Get(5.14)));
		/// - myVar의 정수형의 버림한 값을 출력합니다.
		/// 이 인수의 하위함수들은 모두 숫자형이 아니면 오류가 발생합니다.
		/// $number.Write(x:$number.ToCeiling(x:$var.Get(5.14)));
		/// - myVar의 정수형의 올림한 값을 출력합니다.
		/// $number.Write(x:$number.ToString(x:$var.Get(5.14), y:1F));
		/// - myVar를 C#형태의 출력포맷으로 표현된 형식으로 출력합니다.
		/// 이 인수의 하위함수들은 모두 숫자형이 아니면 오류가 발생합니다.
		/// $number.Write(x:$number.Random());
		/// - 임의의 Int32 난수 세트를 생성하고 이를 0부터 Int32.MaxValue까지의
		/// 범위 내에 있는 난수로 반환합니다.
		/// $number.Write(x:$number.Random(x:474));
		/// - 임의의 Int32 난수 세트를 생성하고 이를 0부터 매개변수로 지정한
		/// 값(유효범위 내)까지의 범위 내에 있는 난수로 반환합니다.
		/// </example>
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn Abs(XMLSShell shell, XMLSNode node)
		{
			double number;
			if (!node.TryGetAttribute(shell, 0, out number))
				return XMLSReturn.Error;
			node.SetReturnValue(shell, Math.Abs(number));
			return XMLSReturn.Success;
		}
		/// <summary>
		/// 숫자형에 대한 함수들
		/// <example>
		/// $number.Write(x:$number.Integer(x:3, 6));
		/// -3을 출력합니다.
		/// </example>
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn Integer(XMLSShell shell, XMLSNode node)
		{
			int number;
			if (!node.TryGetAttribute(shell, 0, out number))
				return XMLSReturn.Error;
			node.SetReturnValue(shell, number);
			return XMLSReturn.Success;
		}
		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn Round(XMLSShell shell, XMLSNode node)
		{
			double number;
			if (!node.TryGetAttribute(shell, 0, out number))
				return XMLSReturn.Error;
			int digit = 0;
			if (!node.TryGetAttribute(shell, 1, out digit))
				return XMLSReturn.Error;
			node.SetReturnValue(shell, Math.Round(number, digit));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn Min(XMLSShell shell, XMLSNode node)
		{
			double a;
			if (!node.TryGetAttribute(shell, 0, out a))
				return XMLSReturn.Error;
			double b;
			if( !node.TryGetAttribute(shell, 1, out b))
				return XMLSReturn.Error;
			node.SetReturnValue(shell, Math.Min(a, b));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn Max(XMLSShell shell, XMLSNode node)
		{
			double a;
			if (!node.TryGetAttribute(shell, 0, out a))
				return XMLSReturn.Error;
			double b;
			if( !node.TryGetAttribute(shell, 1, out b))
				return XMLSReturn.Error;
			node.SetReturnValue(shell, Math.Max(a, b));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn ToRound(XMLSShell shell, XMLSNode node)
		{
			object number;
			int digit = 0;
			if (!node.TryGetAttribute(shell, 0, out digit))
				return XMLSReturn.Error;
			if (!node.TryGetRef(shell, out number))
				return XMLSReturn.Error;
			double value = 0;
			try
			{
				value = Convert.ToDouble(number);
			}
			catch
			{
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			}
			node.SetReturnValue(shell, Math.Round(value, digit));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn ToFloor(XMLSShell shell, XMLSNode node)
		{
			object number;
			if (!node.TryGetRef(shell, out number))
				return XMLSReturn.Error;
			double value = 0;
			try
			{
				value = Convert.ToDouble(number);
			}
			catch
			{
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			}
			node.SetReturnValue(shell, Math.Floor(value));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn ToCeiling(XMLSShell shell, XMLSNode node)
		{
			object number;
			if (!node.TryGetRef(shell, out number))
				return XMLSReturn.Error;
			double value = 0;
			try
			{
				value = Convert.ToDouble(number);
			}
			catch
			{
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			}
			node.SetReturnValue(shell, Math.Ceiling(value));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn ToString(XMLSShell shell, XMLSNode node)
		{
			object number;
			string format;
			if (!node.TryGetAttribute(shell, 0, out format))
				return XMLSReturn.Error;
			string result = "{0:" + format + "}";
			if( !node.TryGetRef(shell, out number))
				return XMLSReturn.Error;
			double value = 0;
			try
			{
				value = Convert.ToDouble(number);
			}
			catch
			{
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			}
			node.SetReturnValue(shell, string.Format(result, value));
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 숫자형에 대한 함수들
		/// </summary>
		/// <returns>숫자형에 대한 함수들의 정의된 값을 반환합니다.</returns>
		public static XMLSReturn Random(XMLSShell shell, XMLSNode node)
		{
			System.Random rnd = new System.Random(GetRandomSeed());
			if (node.ContainsAttribute(0))
			{
				int max;
				if (!node.TryGetAttribute(shell, 0, out max))
					return XMLSReturn.Error;
				node.SetReturnValue(shell, rnd.Next(max));
			}
			else
				node.SetReturnValue(shell, rnd.Next());
			return XMLSReturn.Success;
		}

		private static int GetRandomSeed()
		{
			byte[] bytes = new byte[4];           
			RNGCryptoServiceProvider rng = new
				RNGCryptoServiceProvider();
			rng.GetBytes(bytes);
			return BitConverter.ToInt32(bytes, 0);
		}

	}
}
