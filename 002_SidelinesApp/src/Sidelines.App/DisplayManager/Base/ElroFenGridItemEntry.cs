using Sidelines.App.Service;

namespace Sidelines.App.DisplayManager.Base
{
    public abstract class ElroFenGridItemEntry : DmBase
    {
        private string _vmJson;

        public virtual bool HasData { get; set; }

        // The row's source view model, serialized so that a click on the row can recover it
        public string VmJson
        {
            get => _vmJson;
            set => SetProperty(ref _vmJson, value);
        }

        public void SetVm(object vm)
        {
            VmJson = JsonTools.TryToJson(vm, out var json) ? json : null;
        }
    }
}
