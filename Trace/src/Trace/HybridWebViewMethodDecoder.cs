/*
 * Extension method that splits a string at '|' into a method name and data, e.g. "draw|x" gives
 * draw and x.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Diagnostics;

namespace Trace
{
	public static class HybridWebViewMethodDecoder
	{
		public static void Decode(this string encoding, out string method, out string data)
		{
			var result = encoding.Split('|');
			method = result[0];
			// A string without '|' makes this index throw; anything after a second '|' is dropped.
			data = result[1];
		}
	}

}
