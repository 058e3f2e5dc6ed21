// Stand-in for the host application's view models: one small class whose named commands dispatch
// to the handlers the host gave it. An unknown command name throws NotSupportedException naming it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class ValvariaViewModel : IValvariaViewModel
    {
        private readonly Dictionary<string, Action<object>> _commands = new Dictionary<string, Action<object>>();
        private readonly Dictionary<string, Func<string>> _dataStrings = new Dictionary<string, Func<string>>();

        public ValvariaViewModel(string type, string name = null, object data = null)
        {
            Type = type;
            Name = name ?? type;
            Data = data;
        }

        public Guid DataId { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Type { get; }
        public object Data { get; set; }
        public IList<IValvariaViewModel> Children { get; } = new List<IValvariaViewModel>();
        public bool IsDirty { get; set; }
        public Action Build { get; set; }
        public Action Refresh { get; set; }

        public object GetDataObject() => Data;

        public ValvariaViewModel Add(ValvariaViewModel child)
        {
            Children.Add(child);
            return child;
        }

        public ValvariaViewModel On(string command, Action<object> handler)
        {
            _commands[command] = handler;
            return this;
        }

        /// <summary>A command whose answer goes into the Result of a VALVARIACommandGeneralResult.</summary>
        public ValvariaViewModel Answer(string command, Func<object, object> handler) =>
            On(command, arg =>
            {
                var result = arg as VALVARIACommandGeneralResult;
                var answer = handler(result?.Parameter);
                if (result != null) result.Result = answer;
            });

        public ValvariaViewModel Text(string key, Func<string> text)
        {
            _dataStrings[key ?? string.Empty] = text;
            return this;
        }

        public IEnumerable<IValvariaViewModel> Descendants() =>
            Children.SelectMany(c => new[] { c }.Concat((c as ValvariaViewModel)?.Descendants() ?? Enumerable.Empty<IValvariaViewModel>()));

        public IValvariaViewModel GetChildByUUID(Guid id) => Descendants().FirstOrDefault(c => c.DataId == id);
        public IValvariaViewModel GetChildByType(string type) => Descendants().FirstOrDefault(c => c.Type == type);
        public virtual void BuildData() => Build?.Invoke();
        public virtual void UpdateChildren() => Refresh?.Invoke();

        public virtual string GetDataString(string key) =>
            _dataStrings.TryGetValue(key ?? string.Empty, out var text) ? text() : throw new NotSupportedException("Data string " + (key ?? "null"));

        public virtual void RunCommand(string name, object arg)
        {
            if (!_commands.TryGetValue(name, out var handler))
                throw new NotSupportedException("Command " + name + " on " + Type);
            handler(arg);
        }
    }
}
