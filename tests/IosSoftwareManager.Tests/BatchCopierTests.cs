using System.Collections.Generic;
using IosSoftwareManager.model;
using IosSoftwareManager.viewModel;
using Xunit;

// Ticking a family in the batch copier sums the sizes of that family's blue items and
// allows the copy only while they fit in the free space.
public class BatchCopierTests
{
    static VM_ipswItem item(string ipsw, double size, checkBox_Color color)
    {
        return new VM_ipswItem { IpswName = ipsw, Size = size, CheckBox_Color = color };
    }

    [Fact]
    public void FamilyCheckSumsBlueItemsAndCopyNeedsTheSpace()
    {
        var vm = new VM_BatchCopier(new List<VM_ipswItem>
        {
            item("iPhone10,1_16.7_Restore.ipsw", 300, checkBox_Color.Blue),
            item("iPhone12,1_17.1_Restore.ipsw", 50, checkBox_Color.Red),
            item("iPad7,5_17.1_Restore.ipsw", 200, checkBox_Color.Blue),
        });
        vm.AvaliableSpace = 400;

        Assert.False(vm.IcommandDistribution.CanExecute(null)); // no family ticked
        vm.IsIphoneCheck = true;
        Assert.Equal(300, vm.SelectedFileSize);
        Assert.True(vm.IcommandDistribution.CanExecute(null));

        vm.IsIpadCheck = true;
        Assert.Equal(500, vm.SelectedFileSize);
        Assert.True(vm.NoAvaliableSpace);
        Assert.False(vm.IcommandDistribution.CanExecute(null));
    }
}
