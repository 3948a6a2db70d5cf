namespace GcoAPIInterfaces
{
	/// <summary>
	/// Special (delivery) address of an order header; Gravar stores it with the header.
	/// </summary>
	public interface EncomendaMora_0801001
	{
		string Nome { get; set; }
		string Morada { get; set; }
		string Localidade { get; set; }
		string CodigoPostal { get; set; }
		string NumeroContribuinte { get; set; }
		void Gravar();
	}
}
