using IXTEREN.Lib.Gmud.Helpers;
using JD.Clientes;

namespace IXTEREN.Lib.Gmud.Models;

/// <summary>
/// Classe que armazena múltiplos ambientes.
/// </summary>
public sealed class Ambientes : List<Ambiente>
{
    /// <summary>
    /// Obtém ou define o ambiente atual.
    /// </summary>
    public Ambiente Atual { get; internal set; }
    private string _ambienteAtual = "";

    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="Ambientes"/>.
    /// </summary>
    public Ambientes()
    {
        // Starts with an empty placeholder so that Atual is never null before an environment is
        // chosen.
        this.Atual = new();
    }

    /// <summary>
    /// Define o ambiente atual com base no primeiro ambiente da lista.
    /// </summary>
    public void SetAmbienteAtual()
    {
        // Throws if the list is empty.
        SetAmbienteAtual(this[0].Nome);
    }

    /// <summary>
    /// Define o ambiente atual com base no nome fornecido.
    /// </summary>
    /// <param name="nomeAmbiente">Nome do ambiente a ser definido como atual.</param>
    public void SetAmbienteAtual(string nomeAmbiente)
    {
        // A blank name is ignored and leaves Atual unchanged.
        if (string.IsNullOrWhiteSpace(nomeAmbiente))
            return;

        this._ambienteAtual = nomeAmbiente;

        // An unknown name quietly falls back to the first environment; an empty list throws here.
        Atual = Find(a => a.Nome == _ambienteAtual) ?? this[0];

        // This sets global client state as a side effect, and stores the same code on the chosen
        // environment.
        Sigla.DefineCliente(Atual.Licença.DefineSiglaCliente());

        Atual.SiglaCliente = Sigla.Cliente;
    }
}
