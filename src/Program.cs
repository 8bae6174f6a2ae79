/*
 * Builds a Unity container with the Interception extension, maps IRecordWriter to RecordWriter,
 * resolves it through an interface interceptor and calls Add. The Execute attribute on the
 * interface links its calls to ExecuteHandler, which prints the method name and then calls next to
 * go on down the chain.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.InterceptionExtension;


namespace ConsoleApplication2
{
    class Program
    {
        static void Main(string[] args)
        {

            var container = new UnityContainer().AddNewExtension<Interception>().RegisterType<IRecordWriter, RecordWriter>();
            // The interceptor must be set before Resolve so the resolved object is a proxy over
            // RecordWriter, not the plain class.
            container.Configure<Interception>().SetInterceptorFor<IRecordWriter>(new InterfaceInterceptor());

            var recordWriter = container.Resolve<IRecordWriter>();
            recordWriter.Add();
            // Waits for input so the console output stays visible.
            System.Console.ReadLine();
        }
    }
    public class RecordWriter : IRecordWriter
    {

        public void Add()
        {
            System.Console.WriteLine("Add成功！");
        }

        public void Delete()
        {
            System.Console.WriteLine("Delete成功！");
        }
    }


    public class ExecuteAttribute : HandlerAttribute
    {

        public override ICallHandler CreateHandler(IUnityContainer container)
        {

            return new ExecuteHandler();
        }
    }
    public class ExecuteHandler : ICallHandler
    {

        public object Invoke(System.Reflection.MethodInfo method, System.Func<object> next)
        {
            System.Console.WriteLine("执行" + method.Name);
            // Returning next()'s result hands the rest of the chain's return value back; skipping
            // it would end the call here.
            return next();
        }
    }
    [Execute]
    public interface IRecordWriter
    {
        void Add();
        void Delete();

    }
}
