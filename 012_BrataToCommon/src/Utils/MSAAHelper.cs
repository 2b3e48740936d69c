/*
 * Finds and describes Microsoft Active Accessibility objects in a window's accessibility tree. A
 * caller gets a root object from a window handle. It then searches that root depth-first, either
 * for the first object whose name matches a regular expression and whose role text matches, or for
 * every object with a role. Both searches read each child's role and state as text through
 * GetRoleText and GetStateText. Any child whose reads throw is skipped, together with its subtree.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BrataTo.Common.Utils
{
    public static class MSAAHelper
    {
        /// <summary>
        /// The array is sized to the reported child count; an unreadable count gives an empty array
        /// and makes no native call. The obtained count is not checked, so any slot left unwritten
        /// stays null, and a null slot throws inside the searches' try blocks.
        /// </summary>
        public static IAccessible[] GetAccessibleChildren(IAccessible accContainer)
        {
            int accChildCount;
            try
            {
                accChildCount = accContainer.accChildCount;
            }
            catch (Exception)
            {
                accChildCount = 0;
            }
            IAccessible[] pgAccChildren = new IAccessible[accChildCount];
            int pcObtained = 0;
            if (accChildCount != 0)
            {
                NativeMethods.AccessibleChildren(accContainer, 0, accChildCount, pgAccChildren, ref pcObtained);
            }
            return pgAccChildren;
        }

        /// <summary>
        /// Pre-order search: each child is tested before its own descendants, and the first hit is
        /// returned at once. A null container or no hit gives null. The regex matches anywhere in
        /// the name unless the pattern is anchored; the role must equal roleText exactly.
        /// </summary>
        public static IAccessible GetAccessibleObjectByNameAndRole(
            IAccessible accContainer, Regex name, string roleText, bool ignoreInvisible)
        {
            IAccessible accObj = null;
            if (accContainer != null)
            {
                foreach (IAccessible accChild in GetAccessibleChildren(accContainer))
                {
                    // this "string name" may actually be different from "Name"
                    string accChildName = null;
                    string childState = string.Empty;
                    string childRole = string.Empty;

                    try
                    {
                        // Child ID 0 asks each object about itself.
                        accChildName = accChild.accName[0];
                        childState = GetStateText((MSAAStateConstants)accChild.get_accState(0));
                        childRole = GetRoleText(Convert.ToUInt32(accChild.get_accRole(0)));
                    }
                    catch (Exception) { continue; }

                    // Depends on the state text containing the lowercase word. An invisible
                    // child's descendants are not searched either.
                    if (ignoreInvisible && childState.Contains("invisible"))
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(accChildName) &&
                        name.Match(accChildName).Success &&
                        childRole == roleText)
                    {
                        return accChild;
                    }

                    // This runs even when the child's name or role does not match.
                    accObj = GetAccessibleObjectByNameAndRole(accChild, name, roleText, ignoreInvisible);
                    if (accObj != null)
                    {
                        return accObj;
                    }
                }
            }
            return accObj;
        }

        /// <summary>
        /// The role name is written into a 1024-character buffer. The searches compare roleText
        /// against this returned text, so it must use the same wording.
        /// </summary>
        public static string GetRoleText(uint role)
        {
            StringBuilder roleText = new StringBuilder(1024);
            NativeMethods.GetRoleText(role, roleText, (uint)roleText.Capacity);
            return roleText.ToString();
        }

        // These Flags are note StateConstants, and a couple are invalid options
        // This is a workaround to combine some fixed state flags
        public static string GetStateText(MSAAStateConstants stateBit)
        {
            int capacity = 1024;
            StringBuilder focusText = new StringBuilder(capacity);
            StringBuilder sizeText = new StringBuilder(capacity);
            StringBuilder moveText = new StringBuilder(capacity);
            StringBuilder invisibleText = new StringBuilder(capacity);
            StringBuilder unavailableText = new StringBuilder(capacity);
            StringBuilder hasPopupText = new StringBuilder(capacity);

            // Only these exact flag combinations are expanded into comma-joined names; any other
            // value is passed to the system as is, except that an invisible flag combined with
            // other flags is named separately.
            if (stateBit == (MSAAStateConstants.STATE_SYSTEM_SIZEABLE | MSAAStateConstants.STATE_SYSTEM_MOVEABLE | MSAAStateConstants.STATE_SYSTEM_FOCUSABLE))
            {
                // should combine into "focusable, sizeable, moveable"
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_FOCUSABLE, focusText, (uint)focusText.Capacity);
                // The three names are joined with a comma and no space.
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_SIZEABLE, sizeText, (uint)sizeText.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_MOVEABLE, moveText, (uint)moveText.Capacity);
                return focusText + "," + sizeText + "," + moveText;
            }

            // This needs an exact match. A value with any further bit, such as focusable,
            // invisible and selected together, falls through to the general invisible split below.
            if (stateBit == (MSAAStateConstants.STATE_SYSTEM_INVISIBLE | MSAAStateConstants.STATE_SYSTEM_FOCUSABLE))
            {
                // should combine into "focusable, invisible"
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_FOCUSABLE, focusText, (uint)focusText.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_INVISIBLE, invisibleText, (uint)invisibleText.Capacity);
                return focusText + "," + invisibleText;
            }

            if (stateBit == (MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE | MSAAStateConstants.STATE_SYSTEM_FOCUSABLE))
            {
                // should combine into "focusable,  unavailable"
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_FOCUSABLE, focusText, (uint)focusText.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE, unavailableText, (uint)unavailableText.Capacity);
                return focusText + "," + unavailableText;
            }

            if (stateBit == (MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE | MSAAStateConstants.STATE_SYSTEM_HASPOPUP))
            {
                // should combine into "hasPopup, unavailable"
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_HASPOPUP, hasPopupText, (uint)hasPopupText.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE, unavailableText, (uint)unavailableText.Capacity);
                return hasPopupText + "," + unavailableText;
            }

            StringBuilder stateText = new StringBuilder(capacity);
            // Any other value with the invisible bit plus at least one more bit is split. The
            // remaining bits are named in one call, and the invisible name is appended after a
            // comma. The invisible bit on its own goes to the single call below.
            if ((stateBit & MSAAStateConstants.STATE_SYSTEM_INVISIBLE) != 0 && stateBit != MSAAStateConstants.STATE_SYSTEM_INVISIBLE)
            {
                NativeMethods.GetStateText(stateBit & ~MSAAStateConstants.STATE_SYSTEM_INVISIBLE, stateText, (uint)stateText.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_INVISIBLE, invisibleText, (uint)invisibleText.Capacity);
                return stateText + "," + invisibleText;
            }
            NativeMethods.GetStateText(stateBit, stateText, (uint)stateText.Capacity);
            return stateText.ToString();
        }

        /// <summary>
        /// Appends every match in pre-order to the caller's list without clearing it, so the list
        /// must already exist. Descendants of a match are also visited, so nested objects with the
        /// same role are all added.
        /// </summary>
        public static void GetAccessibleObjectListByRole(
            IAccessible accContainer, string roleText, ref List<IAccessible> accObjList, bool ignoreInvisible)
        {
            if (accContainer != null)
            {
                foreach (IAccessible accChild in GetAccessibleChildren(accContainer))
                {
                    string childRole = null;
                    string childState = string.Empty;

                    try
                    {
                        childRole = GetRoleText(Convert.ToUInt32(accChild.get_accRole(0)));
                        childState = GetStateText((MSAAStateConstants)accChild.get_accState(0));
                    }
                    catch (Exception) { continue; }

                    if (ignoreInvisible && childState.Contains("invisible"))
                    {
                        continue;
                    }

                    if (childRole == roleText)
                    {
                        accObjList.Add(accChild);
                    }
                    GetAccessibleObjectListByRole(accChild, roleText, ref accObjList, ignoreInvisible);
                }
            }
        }

        /// <summary>
        /// Object ID 0 is OBJID_WINDOW, requested through the IAccessible interface's GUID. A zero
        /// handle, or a result that is not IAccessible, gives null.
        /// </summary>
        public static IAccessible GetAccessibleObjectFromHandle(IntPtr hWnd)
        {
            IAccessible accObj = null;
            if (hWnd != IntPtr.Zero)
            {
                Guid guid = typeof(IAccessible).GUID;
                accObj = NativeMethods.AccessibleObjectFromWindow(hWnd, 0u, ref guid) as IAccessible;
            }
            return accObj;
        }
    }
}
