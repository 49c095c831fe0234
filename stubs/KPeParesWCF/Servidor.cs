// Stand-in for the Kactus application server: serves IKPeParesWCF on loopback over the part of
// net.tcp that NetTcpBinding(SecurityMode.Transport) uses: TLS with the certificate for localhost in the
// current user's store (dotnet dev-certs https --trust), and the WCF client package's own encoder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KPeParesBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KPeParesWCF
{
    public static class Servidor
    {
        private const string Espacio = "http://kactus";

        public static void Main(string[] args)
        {
            int puerto = Iniciar(args.Length > 0 ? int.Parse(args[0]) : 8523, args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("net.tcp://localhost:" + puerto);
            Thread.Sleep(Timeout.Infinite);
        }

        public static int Iniciar(int puerto, int segundosInactividad, X509Certificate2 certificado = null)
        {
            if (certificado == null)
            {
                X509Store almacen = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                almacen.Open(OpenFlags.ReadOnly);
                certificado = almacen.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, "CN=localhost", true).First(c => c.HasPrivateKey);
            }
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            Servicio.Consultar(conexion, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos.sql")), new object[0]);
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    cliente.ReceiveTimeout = segundosInactividad * 1000;
                    new Thread(() => Atender(cliente, new Servicio(conexion), certificado)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)escucha.LocalEndpoint).Port;
        }

        private static void Atender(TcpClient cliente, Servicio servicio, X509Certificate2 certificado)
        {
            MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager memoria = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (cliente)
            {
                try
                {
                    Stream red = cliente.GetStream();
                    int registro;
                    while ((registro = LeerByte(red)) != 0x0C)
                    {
                        if (registro == 0x00)
                            LeerBytes(red, 2);
                        else if (registro == 0x01 || registro == 0x03)
                            LeerBytes(red, 1);
                        else
                            LeerBytes(red, LeerTamano(red));
                        if (registro == 0x09)
                        {
                            red.WriteByte(0x0A);
                            SslStream seguro = new SslStream(red);
                            seguro.AuthenticateAsServer(certificado);
                            red = seguro;
                        }
                    }
                    if (!(red is SslStream))
                        throw new IOException("Transport security is required");
                    red.WriteByte(0x0B);
                    while ((registro = LeerByte(red)) == 0x06)
                    {
                        Message pedido = codificador.ReadMessage(new ArraySegment<byte>(LeerBytes(red, LeerTamano(red))), memoria);
                        Message respuesta = Responder(pedido, servicio, codificador.MessageVersion);
                        respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
                        ArraySegment<byte> bytes = codificador.WriteMessage(respuesta, int.MaxValue, memoria);
                        red.WriteByte(0x06);
                        EscribirTamano(red, bytes.Count);
                        red.Write(bytes.Array, bytes.Offset, bytes.Count);
                    }
                    if (registro == 0x07)
                        red.WriteByte(0x07);
                }
                catch (Exception)
                {
                    // Session idle past the setting, closed by the client, not secured or not understood: drop it.
                }
            }
        }

        private static Message Responder(Message pedido, Servicio servicio, MessageVersion version)
        {
            MethodInfo metodo = typeof(IKPeParesWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            XmlDictionaryReader lector = pedido.GetReaderAtBodyContents();
            lector.ReadStartElement();
            for (int i = 0; i < parametros.Length; i++)
            {
                if (!parametros[i].IsOut)
                    argumentos[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(lector);
            }
            try
            {
                object resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, argumentos, null);
                return Message.CreateMessage(version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(metodo, resultado, argumentos));
            }
            catch (Exception e)
            {
                return Message.CreateMessage(version, new FaultCode("Sender"), e.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Espacio, new[] { typeof(object[]) });
        }

        private class Cuerpo : BodyWriter
        {
            private MethodInfo metodo;
            private object resultado;
            private object[] argumentos;

            public Cuerpo(MethodInfo metodo, object resultado, object[] argumentos) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.argumentos = argumentos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Espacio);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                ParameterInfo[] parametros = metodo.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i].ParameterType.IsByRef)
                        Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, argumentos[i]);
                }
                escritor.WriteEndElement();
            }
        }

        private static int LeerByte(Stream red)
        {
            int valor = red.ReadByte();
            if (valor < 0)
                throw new EndOfStreamException();
            return valor;
        }

        private static byte[] LeerBytes(Stream red, int cantidad)
        {
            byte[] bytes = new byte[cantidad];
            red.ReadExactly(bytes);
            return bytes;
        }

        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int valor = LeerByte(red);
                tamano |= (valor & 0x7F) << desplazamiento;
                if (valor < 0x80)
                    return tamano;
            }
        }

        private static void EscribirTamano(Stream red, int tamano)
        {
            while (tamano >= 0x80)
            {
                red.WriteByte((byte)(tamano | 0x80));
                tamano >>= 7;
            }
            red.WriteByte((byte)tamano);
        }
    }
}
