// Stand-in for the maker's editor framework (LORVIVIO.Editor): command
// actions, their services and the commands built from a string table. Only what the parts call.
using System;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// What a command was executed with.
    /// </summary>
    public class CommandData
    {
        public CommandData(ICommand command, object parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        public ICommand Command { get; private set; }
        public object Parameter { get; private set; }
    }

    /// <summary>
    /// Resolves the parameter an action works on from the command's data.
    /// </summary>
    public delegate T ParameterResolverDelegate<T>(CommandData data);

    /// <summary>
    /// Base of the command actions: the services a host registers.
    /// </summary>
    public abstract class CommandAction
    {
        private static readonly ServiceContainer _services = new ServiceContainer();

        /// <summary>
        /// The services the host registers (IMessageBoxService, ICommonDialogService).
        /// </summary>
        public static IServiceContainer Services
        {
            get { return _services; }
        }

        /// <summary>
        /// The registered service of type T; null when none is.
        /// </summary>
        protected T GetService<T>() where T : class
        {
            return _services.GetService(typeof(T)) as T;
        }
    }

    /// <summary>
    /// An action run by a command, on the parameter its resolver gives.
    /// </summary>
    public abstract class ButtonAction<T> : CommandAction
    {
        private readonly ParameterResolverDelegate<T> _resolver;

        protected ButtonAction(ParameterResolverDelegate<T> resolver)
        {
            _resolver = resolver;
        }

        public virtual bool CanExecute(T dc)
        {
            return true;
        }

        public virtual void Execute(T dc)
        {
        }

        /// <summary>
        /// Executes with the command's data; by default Execute(dc).
        /// </summary>
        public virtual void Execute(T dc, CommandData data)
        {
            Execute(dc);
        }

        /// <summary>
        /// Runs this action when the command is executed on the element.
        /// </summary>
        public void AddBinding(ICommand command, UIElement element)
        {
            element.CommandBindings.Add(new CommandBinding(
                command,
                (s, e) =>
                {
                    CommandData data = new CommandData(e.Command, e.Parameter);
                    Execute(Resolve(data), data);
                },
                (s, e) => e.CanExecute = CanExecute(Resolve(new CommandData(e.Command, e.Parameter)))));
        }

        /// <summary>
        /// The parameter the resolver gives for the command's data.
        /// </summary>
        protected T Resolve(CommandData data)
        {
            return _resolver(data);
        }
    }

    /// <summary>
    /// An action run by a most-recently-used list entry: the parameter is "path|additional|…".
    /// </summary>
    public abstract class MruCommandAction<T> : ButtonAction<T>
    {
        protected MruCommandAction(ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
        }

        public abstract void Execute(T dc, string path, string[] additional);

        public override void Execute(T dc, CommandData data)
        {
            string[] parts = ((string)data.Parameter).Split('|');
            Execute(dc, parts[0], parts[1..]);
        }
    }

    public interface IMessageBoxService
    {
        MessageBoxResult Show(string message);
        MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon);
    }

    public interface ICommonDialogService
    {
        bool ShowOpenFile(string filter, out string[] paths);
        bool ShowSaveFile(string filter, out string path);
    }

    public enum CommandStringCategory
    {
        DefaultText,
        DefaultToolTip,
        DefaultInputGestureText,
    }

    /// <summary>
    /// A command's strings from a string table: "Id_Category" names.
    /// </summary>
    public class CommandResourceManager : ResourceManager
    {
        public CommandResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly)
        {
        }

        public string GetString(string id, CommandStringCategory category)
        {
            return GetString(id + "_" + category, CultureInfo.CurrentUICulture) ?? string.Empty;
        }

        /// <summary>
        /// The command's key gestures, from its input gesture text (for example "Ctrl+R").
        /// </summary>
        public InputGestureCollection GetGestures(string id)
        {
            InputGestureCollection gestures = new InputGestureCollection();
            string text = GetString(id, CommandStringCategory.DefaultInputGestureText);
            if (text.Length > 0)
            {
                gestures.Add((KeyGesture)new KeyGestureConverter().ConvertFromInvariantString(text));
            }
            return gestures;
        }
    }

    /// <summary>
    /// A routed command with a description and an icon.
    /// </summary>
    public class RockstarRoutedCommand : RoutedUICommand
    {
        public RockstarRoutedCommand(string text, Type ownerType, InputGestureCollection gestures, string hotKeyFormat, string description, BitmapSource icon)
            : base(text, text, ownerType, gestures)
        {
            HotKeyFormat = hotKeyFormat;
            Description = description;
            Icon = icon;
        }

        public string HotKeyFormat { get; private set; }
        public string Description { get; private set; }
        public BitmapSource Icon { get; private set; }
    }

    public static class CommonIcons
    {
        /// <summary>
        /// A blank 16 by 16 placeholder.
        /// </summary>
        public static readonly BitmapSource Refresh = CreateBlank();

        private static BitmapSource CreateBlank()
        {
            BitmapSource source = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
            source.Freeze();
            return source;
        }
    }
}
