// Stand-in for the docking manager of the third-party Windows Forms control library that the
// host's result views use; that library is paid for and not to be had here.
namespace Syncfusion.Windows.Forms.Tools { }
