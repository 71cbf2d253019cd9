/*
 * Marker attribute for properties, at most one per property; it carries no data.
 */
using System;

using System.Windows;
using System.Windows.Threading;


namespace SharpLib.Charting
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal sealed class NotNullAttribute : Attribute
	{
	}
}
