// Stand-in for Ultimate Mobile's UM_Player: the signed-in game-services player.
public class UM_Player
{
    private readonly string playerId;
    private readonly string name;

    public UM_Player(string playerId, string name)
    {
        this.playerId = playerId;
        this.name = name;
    }

    public string PlayerId
    {
        get { return playerId; }
    }

    public string Name
    {
        get { return name; }
    }
}
