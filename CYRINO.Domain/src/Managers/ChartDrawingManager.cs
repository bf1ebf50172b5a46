/*
 * Keeps chart drawings in memory, loaded lazily from the repository, and lets callers list,
 * create, edit, hide, delete, undo and redo them per instrument. Every read and mutation runs
 * inside one lock. A mutation that changes something edits the shared list, records one history
 * step for the drawing's instrument and saves the whole file. Once the lock is released it raises
 * DrawingsChanged. Undo and redo stacks live only in this instance's dictionary, keyed by
 * instrument id, and are not saved with the file. A step is a list of changes, each with a before
 * clone, an after clone and an index; a null before marks a creation and a null after marks a
 * deletion.
 */
using System.Threading;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.ChartDrawings;
using DrabeTia.Mapper.Domain;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;

namespace CYRINO.Domain.Managers;

public class ChartDrawingManager : IChartDrawingManager
{
    private IChartDrawingRepository _repository;

    private readonly Lock _lock = new();
    /// <summary>
    /// For each instrument id, an undo stack and a redo stack of steps, with the last list element
    /// as the top.
    /// </summary>
    private readonly Dictionary<string, (List<IReadOnlyList<ChartDrawingChange>> Undo, List<IReadOnlyList<ChartDrawingChange>> Redo)> _history = new();

    private ChartDrawingFileEntity? _file;

    /// <summary>
    /// Read from the repository on first access and reused afterwards; every save writes this same
    /// object back.
    /// </summary>
    private ChartDrawingFileEntity File => _file ??= _repository.Get();

    public ChartDrawingManager(IChartDrawingRepository repository)
    {
        _repository = repository;
    }

    private List<ChartDrawingEntity> Drawings => File.Drawings;

    public event Action? DrawingsChanged;

    public IReadOnlyList<ChartDrawingDto> GetDrawings(string instrumentId)
    {
        using (_lock.EnterScope())
            return Drawings.Where(x => x.GetInstrumentId() == instrumentId).ToMappedList<ChartDrawingEntity, ChartDrawingDto>();
    }

    public ChartDrawingStyleDto GetDefaultStyle(ChartDrawingKind kind)
    {
        using (_lock.EnterScope())
        {
            var style = File.ToolStyles.FirstOrDefault(x => x.Kind == kind)?.Style;

            return style is not null ? style.ToDto() : kind.GetBuiltInStyle();
        }
    }

    public ChartDrawingDto Create(CreateChartDrawingRequest request)
    {
        request.Validate();

        // The default style is resolved before this method takes the lock, because GetDefaultStyle
        // takes the lock itself.
        var style = request.Style ?? GetDefaultStyle(request.Kind);
        var instrumentId = request.GetInstrumentId();
        
        ChartDrawingDto dto;

        using (_lock.EnterScope())
        {
            // Both limits are checked before anything is added: 5000 drawings across all
            // instruments and 500 per instrument, so the 501st drawing for one instrument is
            // rejected.
            if (Drawings.Count >= 5000) throw new DrabeTiaBadRequestException(ValidationCodes.ChartDrawingValidationCodes.ChartDrawingCapacityExceeded.GetValidationMessage(5000));
            if (Drawings.Count(x => x.GetInstrumentId() == instrumentId) >= 500) throw new DrabeTiaBadRequestException(ValidationCodes.ChartDrawingValidationCodes.ChartDrawingLimitExceeded.GetValidationMessage(500));

            // An empty instrument key is stored as null. Text is kept and trimmed only for Text
            // drawings, and fib levels are kept only for fib kinds that supplied them.
            var drawing = new ChartDrawingEntity
            {
                Id = Guid.NewGuid().ToString("N"),
                Broker = request.Broker,
                InstrumentKey = string.IsNullOrEmpty(request.InstrumentKey) ? null : request.InstrumentKey,
                ConId = request.ConId,
                Kind = request.Kind,
                Points = ToEntities(request.Points),
                Text = request.Kind == ChartDrawingKind.Text ? request.Text!.Trim() : null,
                Style = style.ToEntity(),
                FibLevels = request.Kind.IsFib() && request.FibLevels is not null
                    ? request.FibLevels.ToEntities()
                    : null
            };
            
            Drawings.Add(drawing);

            // The creation is recorded with a null before state; its index is taken after Add, so
            // it locates the new drawing.
            Record(instrumentId, [new(null, drawing.Clone(), ChartDrawingHistoryHelpers.GetContractIndex(Drawings, drawing.Id))]);

            _repository.Save(File);

            dto = drawing.ToMapped<ChartDrawingEntity, ChartDrawingDto>();
        }

        // Raised after the lock is released, so handlers run without holding it.
        DrawingsChanged?.Invoke();

        return dto;
    }

    public ChartDrawingDto Update(UpdateChartDrawingRequest request)
    {
        request.Validate();

        return Change(request.Id, drawing =>
        {
            // The checks run before any field is assigned. A rejected update therefore leaves the
            // drawing unchanged, and because the throw escapes Change before Record and Save, it
            // adds no history.
            if (!drawing.Kind.HasValidPointCount(request.Points.Count)) throw new DrabeTiaBadRequestException(ValidationCodes.ChartDrawingValidationCodes.InvalidChartDrawingPointCount.GetValidationMessage());
            if (drawing.Kind == ChartDrawingKind.Text)
            {
                // Omitted text keeps the current text, and the result must still contain a
                // non-whitespace character.
                var text = request.Text ?? drawing.Text;

                if (string.IsNullOrWhiteSpace(text)) throw new DrabeTiaBadRequestException(ValidationCodes.ChartDrawingValidationCodes.TextRequired.GetValidationMessage());

                drawing.Text = text.Trim();
            }

            drawing.Points = ToEntities(request.Points);
        });
    }

    public ChartDrawingDto UpdateProperties(UpdateChartDrawingPropertiesRequest request)
    {
        request.Validate();

        return Change(request.Id, drawing =>
        {
            if (request.Style is { } style)
            {
                drawing.Style = style.ToEntity();
                // Setting a style also replaces the remembered tool style for this kind, which
                // GetDefaultStyle returns for later drawings of that kind. This tool style change
                // is not part of the recorded step.
                File.ToolStyles.RemoveAll(x => x.Kind == drawing.Kind);
                File.ToolStyles.Add(new() { Kind = drawing.Kind, Style = style.ToEntity() });
            }

            if (request.IsLocked is { } isLocked) drawing.IsLocked = isLocked;

            if (request.IsHidden is { } isHidden) drawing.IsHidden = isHidden;

            // Fib levels sent for a non-fib drawing are ignored without error.
            if (request.FibLevels is { } fibLevels && drawing.Kind.IsFib())
                drawing.FibLevels = fibLevels.ToEntities();
        });
    }

    public void Delete(string id)
    {
        int index;

        using (_lock.EnterScope())
        {
            index = Drawings.FindIndex(x => x.Id == id);

            // An unknown id does nothing: it adds no history, saves nothing and raises no event.
            if (index < 0) return;

            var drawing = Drawings[index];
            // The index is computed before RemoveAt, while the drawing is still in the list.
            var change = new ChartDrawingChange(drawing.Clone(), null, ChartDrawingHistoryHelpers.GetContractIndex(Drawings, id));

            Drawings.RemoveAt(index);
            
            Record(drawing.GetInstrumentId(), [change]);

            _repository.Save(File);
        }

        DrawingsChanged?.Invoke();
    }

    public int DeleteAll(string instrumentId)
    {
        int count;

        using (_lock.EnterScope())
        {
            // Changes are captured before RemoveAll. Here i is the position among this
            // instrument's drawings, so the second matching drawing gets 1.
            var removed = Drawings.Where(x => x.GetInstrumentId() == instrumentId).Select((x, i) => new ChartDrawingChange(x.Clone(), null, i)).ToList();

            count = Drawings.RemoveAll(x => x.GetInstrumentId() == instrumentId);

            if (count == 0) return 0;

            // All removals form one step, so a single Undo brings them back together.
            Record(instrumentId, removed);

            _repository.Save(File);
        }

        DrawingsChanged?.Invoke();

        return count;
    }

    public int ShowHidden(string instrumentId)
    {
        int count;

        using (_lock.EnterScope())
        {
            var changes = new List<ChartDrawingChange>();

            foreach (var drawing in Drawings.Where(x => x.GetInstrumentId() == instrumentId && x.IsHidden))
            {
                var before = drawing.Clone();

                drawing.IsHidden = false;

                // Each drawing that is shown again adds a before and after clone, and all of them
                // go into one step.
                changes.Add(new(before, drawing.Clone(), ChartDrawingHistoryHelpers.GetContractIndex(Drawings, drawing.Id)));
            }

            count = changes.Count;

            // When no drawing was hidden, nothing is recorded, saved or raised.
            if (count == 0) return 0;

            Record(instrumentId, changes);

            _repository.Save(File);
        }

        DrawingsChanged?.Invoke();

        return count;
    }

    public bool CanUndo(string instrumentId) { using (_lock.EnterScope()) return _history.TryGetValue(instrumentId, out var h) && h.Undo.Count > 0; }

    public bool CanRedo(string instrumentId) { using (_lock.EnterScope()) return _history.TryGetValue(instrumentId, out var h) && h.Redo.Count > 0; }

    public bool Undo(string instrumentId) => Step(instrumentId, true);

    public bool Redo(string instrumentId) => Step(instrumentId, false);

    private bool Step(string instrumentId, bool undo)
    {
        using (_lock.EnterScope())
        {
            if (!_history.TryGetValue(instrumentId, out var h)) return false;

            // Undo moves a step from the undo stack to the redo stack, and Redo does the reverse.
            // The same step is applied with the flag giving the direction: after Create then Undo,
            // the creation step sits on the redo stack and Redo applies it again.
            var stacks = undo
                ? (from: h.Undo, to: h.Redo)
                : (from: h.Redo, to: h.Undo);

            // An unknown instrument or an empty source stack returns false, with no save and no
            // event.
            if (stacks.from.Count == 0) return false;

            var step = stacks.from[^1];

            stacks.from.RemoveAt(stacks.from.Count - 1);

            ChartDrawingHistoryHelpers.Apply(Drawings, step, undo);

            stacks.to.Add(step);

            _repository.Save(File);
        }

        DrawingsChanged?.Invoke();

        return true;
    }

    private ChartDrawingDto Change(string id, Action<ChartDrawingEntity> edit)
    {
        ChartDrawingDto dto;

        using (_lock.EnterScope())
        {
            var drawing = Drawings.FirstOrDefault(x => x.Id == id) ?? throw new DrabeTiaBadRequestException(ValidationCodes.ChartDrawingValidationCodes.ChartDrawingNotFound.GetValidationMessage());
            // The before clone is taken ahead of edit, so the recorded change holds the prior
            // state.
            var before = drawing.Clone();

            edit(drawing);
            Record(drawing.GetInstrumentId(), [new(before, drawing.Clone(), ChartDrawingHistoryHelpers.GetContractIndex(Drawings, id))]);

            _repository.Save(File);
            dto = drawing.ToMapped<ChartDrawingEntity, ChartDrawingDto>();
        }

        DrawingsChanged?.Invoke();

        return dto;
    }

    private void Record(string instrumentId, IReadOnlyList<ChartDrawingChange> step)
    {
        // The stacks are created on an instrument's first recorded step, and Push is given a limit
        // of 100.
        if (!_history.TryGetValue(instrumentId, out var h)) _history[instrumentId] = h = new([], []);

        ChartDrawingHistoryHelpers.Push(h.Undo, h.Redo, step, 100);
    }

    /// <summary>
    /// Only Time and Price are copied into the new point entities.
    /// </summary>
    private static List<ChartDrawingPointEntity> ToEntities(List<ChartDrawingPointDto> points) => points.Select(x => new ChartDrawingPointEntity { Time = x.Time, Price = x.Price }).ToList();
}
