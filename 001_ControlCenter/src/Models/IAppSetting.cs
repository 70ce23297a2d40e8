/*
 * Contract for settings objects that can check their own values.
 */
using ControlCenter.ViewModels;

namespace ControlCenter.Models
{
    public interface IAppSetting
    {
        void Validate();
    }
}
