/*
 * Gives VM_ipswItem a second type name; it adds no members, and its constructor is empty.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;
using System.Windows;
using System.Windows.Controls;

namespace IosSoftwareManager.viewModel
{
    public class VM_MainListItem : VM_ipswItem
    {
        public VM_MainListItem()
        {

        }
    }
}
