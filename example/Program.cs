/*
 * Starts the game's part around the plugin and reads commands, one a line, from standard input.
 */
using System.IO;

var partida = new Partida(Directory.GetCurrentDirectory());
System.Console.Write(partida.Rejilla());
string linea;
while ((linea = System.Console.ReadLine()) != null && linea.Trim() != "quit")
{
    if (System.Console.IsInputRedirected)
        System.Console.WriteLine("> " + linea);
    System.Console.Write(partida.Orden(linea));
}
