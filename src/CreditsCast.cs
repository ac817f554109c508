/*
 * Fills the cast page of the credits: a names column and a roles column, with roles drawn from a
 * fixed list of joke parts. When scores are displayed, GenerateTitles puts "Gana" at the top of
 * the role column and, if the negativeVo setting is on, "Pierde" at the bottom. Roles are taken in
 * order from _roles, and Shuffle is called on the array each time the index wraps. Consecutive
 * calls therefore keep drawing from the same pass instead of restarting it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreditsCast : CreditsPage
{
    [SerializeField]
    TMPro.TMP_Text _namesText;
    [SerializeField]
    TMPro.TMP_Text _rolesText;
    [SerializeField]
    TMPro.TMP_Text _dotLengthHelper;

    /// <summary>
    /// Limits fading to the names and roles columns, instead of every child Graphic the base class
    /// would collect.
    /// </summary>
    protected override void StoreText()
    {
        _graphics = new TMPro.TMP_Text[] { _namesText, _rolesText };
    }

    string[] _roles = new string[]
    {
        "Hombre con paraguas",
        "Bebe montado en un perro",
        "Mujer fea #2",
        "Hombre pelirrojo",
        "Hare Krishna",
        "Perro del terror",
        "Prisionero apestoso",
        "Hombre divorciado",
        "Invitado sensual",
        "Amigos de Esteban",
        "Hombre del taxi #2 ",
        "Perrito caliente",
        "Vendedor",
        "Chico fiestero",
        "Mujer pedorra #3",
        "Doble holandesa",
        "Zombi destacado",
        "Cliente en pizzeria",
        "Director de orquesta",
        "Gran patan",
        "Cadaver #2",
        "Hombre de fiesta",
        "Secretario enfadado",
        "Caminante por la playa",
        "Guardia guapo de banco",
        "Policia de Las Vegas",
        "Coreano",
        "Asesino ciborg #4",
        "Viejo aldeano",
        "Copiloto",
        "Dama sensual del almuerzo",
        "Viejo golfista",
        "Britanico molesto",
        "Paramedico",
        "Fisicoculturista feo",
        "Hombre del muelle",
        "Motorista enfadado",
        "Esteban Quito",
        "Chico molestoso #3",
        "Asistente a conciertos",
        "Hombre con mancha",
        "Antiguo socorrista",
        "Chica del palo de pogo",
        "Espeluznante menor ruso",
        "Hombre desnudo #2",
        "Fanatico enloquecido",
        "Yola Prieto",
        "Agente sensual del FBI",
        "2º Soldado zombie",
        "Obrero polaco",
        "Entrenador de voleibol",
        "Bebe gordo #3",
        "Jefe de grupo",
        "Tripulante de cabina",
        "Segunda esposa de Miguelito",
        "Mujer conmocionada",
        "Vendedor de zapatos",
        "Carlos Guzman, Jr.",
        "Ricky Ricón",
        "Joven policia",
        "Francisco \"Pancho\" Villa",
        "Papasote",
        "Armando Casas",
        "Bebe Jordan",
        "Invitado al banquete",
        "Elver Galarga",
        "Peter La Anguila",
        "Higado graso",
        "Abeja digital #2",
        "Chef dormilon",
        "Hooligan de futbol",
        "Burro #2",
        "Dentista borracho",
        "Reina del baile muerta",
        "Disenadora de moda atrevida",
        "Camarero",
        "Meteorologo cascarrabias",
        "Triste trabajador de circo",
        "Musico fracasado",
        "Mujer alguacil #2",
        "Hombre #1 en el taller",
        "Asistente de tacos",
        "Diplomatico maloliente",
        "Hombre de hielo",
        "La novia de Marcos",
        "Zombie",
        "Caniche de Roberto",
        "Mujer maloliente #3",
        "Bebe moco",
        "Limpiacristales #2",
        "Masticador de chicle",
        "Chico con mal aliento",
        "Bombero",
        "Recaudador de fondos sudoroso",
        "Doctor de Jaime",
        "Anunciador en el aerodromo",
        "Doctor trasero",
        "Conductor ciego #2",
        "Conductor de Carlos",
        "Victima de quemaduras",
        "Aficionado a carreras de autos"
    };

    /// <summary>
    /// One line per entry in the given order: the player's name in the names column and the role
    /// from GenerateTitles beside it.
    /// </summary>
    public void UpdateDisplay(List<LeaderboardEntry> entries, bool displayingScores)
    {
        List<string> titles = GenerateTitles(entries.Count, displayingScores);
        _namesText.text = "";
        _rolesText.text = "";
        for (int i = 0; i < entries.Count; i++)
        {
            _namesText.text += entries[i].player.name + "\n";
            _rolesText.text += titles[i] + "\n";
        }
    }

    /// <summary>
    /// Starts beyond the list length, so the first draw wraps to 0 and shuffles before any role is
    /// used.
    /// </summary>
    int _rolesIndex = 10000;

    /// <summary>
    /// Returns number titles in total. With number 5, scores displayed and negativeVo on: "Gana" is
    /// added, number drops to 4, the loop adds three roles, and "Pierde" makes five. With
    /// negativeVo off the result is "Gana" plus four roles, and without scores it is five roles. A
    /// request larger than what is left of the pass wraps and shuffles mid-call, so a role may
    /// repeat.
    /// </summary>
    List<string> GenerateTitles(int number, bool displayingScores)
    {
        List<string> roles = new List<string>();

        if (displayingScores)
        {
            roles.Add("Gana");
        }
        
        bool showBottom = SaveDataManager.Instance.GetGameSettings().negativeVo;

        if (showBottom && displayingScores)
        {
            number--;
        }
        
        while(roles.Count < number)
        {
            // Incremented before use, so after a reset to 0 on wrap this iteration still reads
            // element 0.
            _rolesIndex++;

            if (_rolesIndex >= _roles.Length)
            {
                _rolesIndex = 0;
                _roles.Shuffle();
            }

            roles.Add(_roles[_rolesIndex]);
        }

        if (showBottom && displayingScores)
        {
            roles.Add("Pierde");
        }
        
        return roles;
    }
}
