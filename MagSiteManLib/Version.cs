/*
 * Product identity constants; FullName combines them at compile time into "MagSiteMan1 Version
 * 0.01 (Alpha-Test)".
 */
using System;

namespace MagSiteManLib
{
	/// <summary>
	/// Version の概要の説明です。
	/// </summary>
	public class Version
	{
		public const string Number   = "0.01";					//数値部分、名前部分
		public const string MyName = "MagSiteMan1"; 
		public const string State  = "Alpha-Test";
		public const string FullName = MyName + " Version " + Number + " (" + State + ")";
	}
}
