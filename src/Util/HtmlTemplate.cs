/*
 * Builds HTML from a template of "<%op name%>" tags whose values and repeated groups are filled in
 * through code. The template is wrapped in a root group, and ToString walks the regex matches in
 * order. GroupToString recurses into each named child group once per added item, emits text
 * between tags, and returns the index of the group's closing tag so the caller can resume after
 * it. Values are HTML-encoded and looked up first in the current item, then in the values
 * inherited from enclosing items; "?{" and "!{" sections are shown or skipped depending on whether
 * a name has a value or child items.
 */
namespace VpxClientCommon.Util
{
   using System;
   using System.Text;
   using System.Web;
   using System.Text.RegularExpressions;
   using System.Collections.Generic;

   using VirtualInfrastructure;
   using VirtualInfrastructure.Utils;

   using VpxClientCommon;

   /// <summary>
   /// Creates HTML pages using a template with groups that may be
   /// repeated with different values, and an engine that resolves
   /// the problem of parsing the proper html strings.
   /// Based on the Asp.net parsing algorithms.
   /// Limitations: Doesn't validate the asp tags or html.
   /// </summary>
   public class HtmlTemplate
   {
      private string _template;
      private VirtualInfrastructure.Utils.Logger _logger;
      private Diagnostics _debug;

      private GroupItemImpl _root = new GroupItemImpl();

      /// <summary>
      /// The op is one or more of the characters { } = ? !, and the name is everything up to the
      /// next percent sign; for example "&lt;%=Name%&gt;" has op "=" and name "Name".
      /// </summary>
      private static Regex AspTagRegex = new Regex(@"<%(?<op>[{}=?!]+)(?<name>[^%]+)%>", RegexOptions.Compiled);

      public HtmlTemplate(VirtualInfrastructure.Utils.Logger logger, string template)
      {
         _logger = logger;
         _debug = new Diagnostics(logger);
         // The doubled braces are escaped for String.Format, so the template becomes "<%{root%>" +
         // template + "<%}root%>". This guarantees at least two matches and lets ToString treat
         // the whole template as one group.
         _template = String.Format("<%{{root%>{0}<%}}root%>", template);
      }

      public GroupItem RootGroupItem
      {
         get { return _root; }
      }

      public void AddValue(string name, string value)
      {
         _root[name] = value;
      }

      public GroupItem AddGroup(string group)
      {
         return _root.AddChild(group);
      }

      public override string ToString()
      {
         MatchCollection matches = AspTagRegex.Matches(_template);

         StringBuilder sb = new StringBuilder();

         // Text before the first tag; because of the root wrapper this is always empty.
         sb.Append(GetLeadingText(matches, 0));
         // The root is rendered as item 1 of 1, starting at match 0, with no inherited values.
         GroupToString(sb, 1, _root, matches, 0, null);

         if (matches.Count > 0)
         {
            Match lastMatch = matches[matches.Count - 1];

            // Text that follows the last row block
            sb.Append(_template.Substring(lastMatch.Index + lastMatch.Length));
         }

         return sb.ToString();
      }

      private string GetLeadingText(MatchCollection matches, int i)
      {
         Match match = matches[i];

         // For the first tag the text starts at position 0; otherwise it starts just after the
         // previous tag, so text between tags is emitted exactly once.
         int pos = 0;
         if (i > 0)
         {
            Match prevMatch = matches[i - 1];
            pos = prevMatch.Index + prevMatch.Length;
         }

         int leadingTextLen = match.Index - pos;

         if (leadingTextLen <= 0)
         {
            return string.Empty;
         }

         return _template.Substring(pos, leadingTextLen);
      }

      public interface GroupItem
      {
         GroupItem AddChild(string name);

         string this[string name] { get; set; }
      }

      private class GroupItemImpl : GroupItem
      {
         public readonly Map<string, string> Items = new Map<string, string>();
         /// <summary>
         /// Maps a group name to its items in the order they were added; each item renders one copy
         /// of that group's template section.
         /// </summary>
         public Map<string, List<GroupItemImpl>> Children = new Map<string, List<GroupItemImpl>>();

         public GroupItemImpl()
         {
         }

         public GroupItem AddChild(string name)
         {
            List<GroupItemImpl> groupList = GetGroupList(name);

            GroupItemImpl child = new GroupItemImpl();
            groupList.Add(child);

            return child;
         }

         public string this[string name]
         {
            get
            {
               return Items[name];
            }
            set
            {
               Items[name] = value;
            }
         }

         private List<GroupItemImpl> GetGroupList(string name)
         {
            List<GroupItemImpl> list = Children[name];
            // A missing entry comes back as null here, so the list is created on first use and
            // stored for later AddChild calls.
            if (list == null)
            {
               list = new List<GroupItemImpl>();
               Children[name] = list;
            }

            return list;
         }
      }

      private string GetValue(GroupItemImpl group, Map<string, string> parentStrings, string name)
      {
         string value = group[name];
         // The item's own value wins; inherited values are consulted only when the item has none.
         if (parentStrings != null && value == null)
         {
            value = parentStrings[name];
         }

         return HttpUtility.HtmlEncode(value);
      }

      private Map<string, string> CreateParentValueMap(GroupItemImpl group, Map<string, string> parentStrings)
      {
         Map<string, string> newParentStrings = parentStrings;

         // A new map is built only when this group has its own values; otherwise the parent map is
         // passed down unchanged.
         if (group.Items.Count > 0)
         {
            newParentStrings = new Map<string, string>();

            if (parentStrings != null)
            {
               foreach (KeyValuePair<string, string> value in parentStrings)
               {
                  newParentStrings.Add(value);
               }
            }

            // The group's values overwrite inherited ones, so if the parent has Host=a and this
            // group has Host=b, nested groups see b.
            foreach (KeyValuePair<string, string> value in group.Items)
            {
               newParentStrings[value.Key] = value.Value;
            }
         }
         return newParentStrings;
      }

      private int GroupToString(StringBuilder sb, int groupItemCount, GroupItemImpl group, MatchCollection matches, int i, Map<string, string> parentStrings)
      {
         Match match = matches[i];

         string beginOp = match.Groups["op"].Value;
         string beginName = match.Groups["name"].Value;

         if (beginOp != "{")
         {
            _debug.Assert(false, "Invalid begin group operator: " + beginOp);
         }

         // Skips the opening tag itself so the loop starts with the first tag inside the group.
         i++;

         for (; i < matches.Count; i++)
         {
            int savedI = i;

            Match match2 = matches[i];
            string op = match2.Groups["op"].Value;
            string name = match2.Groups["name"].Value;
            List<GroupItemImpl> subgroup = null;
            string value;

            sb.Append(GetLeadingText(matches, i));

            switch (op)
            {
               case "=":
                  // "Count" is reserved: it renders the 1-based position of the item in its group,
                  // so three items render 1, 2 and 3.
                  if (name == "Count")
                  {
                     value = groupItemCount.ToString();
                  }
                  else
                  {
                     value = GetValue(group, parentStrings, name);
                  }
                  if (value == null)
                  {
                     // A name missing from the item and from every ancestor is emitted as a
                     // visible marker rather than dropped.
                     value = "*** Not Found: " + name + " ***";
                  }
                  value = value.Replace("\n", "<br/>" + "\n");
                  sb.Append(value);
                  break;

              case "{":
                  subgroup = group.Children[name];
                  if (subgroup == null || subgroup.Count == 0)
                  {
                     // A group with no items is skipped entirely by jumping to its closing tag, so
                     // none of its inner text is emitted.
                     savedI = FindNext(matches, i, "}", name);
                     i = savedI;
                     continue;
                  }

                  int j = 1;

                  // Inherited values are built from the current item, not from the child items
                  // being rendered.
                  Map<string, string> newParentValues = CreateParentValueMap(group, parentStrings);

                  foreach (GroupItemImpl item in subgroup)
                  {
                     // Each item re-renders the same tag range starting at the open tag; each call
                     // returns the index of the matching close tag.
                     savedI = GroupToString(sb, j, item, matches, i, newParentValues);
                     j++;
                  }
                  // Resuming at the close tag makes the loop's increment continue just after it.
                  i = savedI;
                  break;

               case "}":
                  if (name == beginName)
                  {
                     // Returning the close-tag index tells the caller where this group ended.
                     return i;
                  }
                  else
                  {
                     _debug.Assert(false, "Wrong end group: " + name + " instead of " + beginName);
                  }
                  break;

               case "?{":
                  value = GetValue(group, parentStrings, name);
                  subgroup = group.Children[name];
                  // An "if" section is skipped only when the name has neither child items nor a
                  // value; otherwise its contents render as part of this group.
                  if ((subgroup == null || subgroup.Count == 0) && value == null)
                  {
                     savedI = FindNext(matches, i, "?}", name);
                     i = savedI;
                  }
                  break;

               case "!{":
                  value = GetValue(group, parentStrings, name);
                  subgroup = group.Children[name];
                  // A "not" section is the inverse: it is skipped when the name has child items or
                  // a value.
                  if ((subgroup != null && subgroup.Count > 0) || value != null)
                  {
                     savedI = FindNext(matches, i, "!}", name);
                     i = savedI;
                  }
                  break;

               case "?}":
               // Section end markers emit nothing; only their leading text is written.
               case "!}":
                  break;

               default:
                  _debug.Assert(false, "Unknown op: " + op);
                  break;
            }
         }

         // Reached only when the group's close tag is never found, which ends every enclosing
         // loop.
         return matches.Count;
      }

      private int FindNext(MatchCollection matches, int i, string endOp, string endName)
      {
         for (int j = i; j < matches.Count; j++)
         {
            Match match = matches[j];
            string op = match.Groups["op"].Value;
            string name = match.Groups["name"].Value;

            if (op == endOp && name == endName)
            {
               return j;
            }
         }
         // Returning the match count when no end tag exists moves the caller past the last tag, so
         // the rest of the template is skipped.
         return matches.Count;
      }
   }
}
