/*
 * Supplies the Xamarin.Forms dependency service with this platform's local application data folder
 * as the storage path behind iPathInterface.
 */
using System;
using Dorveren.IPM.QuickTask.DataAccess;

[assembly: Xamarin.Forms.Dependency(typeof(Dorveren.PropMgmt.QuickTask.AndroidUI.AndroidPath))]
namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class AndroidPath : iPathInterface
    {
        public string GetPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        }
    }
}
