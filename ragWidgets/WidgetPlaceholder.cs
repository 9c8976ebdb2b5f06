/*
 * Stands in for a widget whose path was not found: a read-only title reading the path plus " (not
 * found)", built on a fresh pipe with id 0, that keeps the path's segments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace ragWidgets
{
	public class WidgetPlaceholder : WidgetTitle
	{
		List<string> m_fullPath = new List<string>();

		public WidgetPlaceholder(String actualPath, Color fillColor)
            : base(new ragCore.BankPipe(), 0, actualPath + " (not found)", null, fillColor, true)
		{
			m_fullPath.AddRange(actualPath.Split('\\'));
		}

		public WidgetPlaceholder(List<string> fullPath, Color fillColor)
            : base(new ragCore.BankPipe(), 0, String.Empty, null, fillColor, true)
		{
			m_fullPath = fullPath;
			// The base received an empty title, so both title fields are filled here from the
			// stored segments.
			m_Title = ActualPath + " (not found)";
            m_String = m_Title;
		}

		public String ActualPath
		{
			get
			{
				return BuildFullPath(m_fullPath);
			}
		}

		public List<string> ActualFullPath
		{
			get
			{
				return m_fullPath;
			}
		}

		public static string BuildFullPath(List<string> path)
		{
			StringBuilder sb = new StringBuilder();
			// A null or empty list gives an empty string, and ["a","b"] gives "a\b".
			if (path != null && path.Count > 0)
			{
				sb.Append(path[0]);
				for (int i = 1; i < path.Count; i++)
				{
					sb.Append("\\");
					sb.Append(path[i]);
				}
			}
			return sb.ToString();
		}
	}
}
